/*
 * Encrypts and decrypts byte arrays with Rijndael in ECB mode and PKCS7 padding, working
 * synchronously and handing the result back as a completed Task.
 */
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace TeltaVia.Services.Cryptography
{
    public class SimpleCryptor : ISimpleCryptor
    {
        public Task<byte[]> DecryptAsync(byte[] key, byte[] input)
        {
            // The key setter throws CryptographicException unless the key is 16, 24 or 32 bytes;
            // ECB uses no IV, so the key alone determines the output.
            using var aes = new RijndaelManaged
            {
                Key = key,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            var ms = new MemoryStream();
            // Leaving this using block disposes the CryptoStream, which writes the final padded
            // block; reading ms before that point would drop it.
            using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
            {
                cs.Write(input, 0, input.Length);
            }

            // ToArray still works after the CryptoStream has closed ms.
            return Task.FromResult(ms.ToArray());
        }

        public Task<byte[]> EncryptAsync(byte[] key, byte[] input)
        {
            using var aes = new RijndaelManaged
            {
                Key = key,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            var ms = new MemoryStream();
            using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
            {
                // A 20-byte input pads to 32 bytes of ciphertext; an exact 16-byte input grows to
                // 32, because PKCS7 always adds padding.
                cs.Write(input, 0, input.Length);
            }

            return Task.FromResult(ms.ToArray());
        }
    }
}
