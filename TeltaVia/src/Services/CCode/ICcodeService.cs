using System.Threading.Tasks;

namespace TeltaVia.Services.CCode
{
    /// <summary>
    /// Contract for the device's confirmation code, kept encrypted on the phone.
    /// </summary>
    public interface ICcodeService
    {
        Task<string> GetCcodeAsync();
        Task SaveCcodeAsync(string ccode);
        bool ValidateCcode(string ccode);
    }
}
