using System.Threading.Tasks;

namespace TeltaVia.Services.Cryptography
{
    /// <summary>
    /// Contract for symmetric encryption of small secrets with a key.
    /// </summary>
    public interface ISimpleCryptor
    {
        Task<byte[]> EncryptAsync(byte[] key, byte[] input);
        Task<byte[]> DecryptAsync(byte[] key, byte[] input);
    }
}
