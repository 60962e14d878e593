/*
 * Stores a six-character code per active device. The code is encrypted with a fixed key through
 * ISimpleCryptor and kept as Base64 in device-dependent settings under the "Ccode" name.
 * GetCcodeAsync reverses SaveCcodeAsync step by step. ValidateCcode checks the format only, and
 * neither method calls it.
 */
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TeltaVia.Services.Cryptography;
using TeltaVia.Services.Device;
using TeltaVia.Services.Storage.PermanentLocalSettings;

namespace TeltaVia.Services.CCode
{
    public class CcodeService : ICcodeService
    {
        public CcodeService(IPermanentLocalSettings permanentLocalSettings, ISimpleCryptor cryptor, IActiveDevice activeDevice)
        {
            _permanentLocalSettings = permanentLocalSettings;
            _cryptor = cryptor;
            _activeDevice = activeDevice;
        }
        
        private readonly IPermanentLocalSettings _permanentLocalSettings;
        private readonly ISimpleCryptor _cryptor;
        private readonly IActiveDevice _activeDevice;

        private const string Ccode = "Ccode";
        private static readonly byte[] CryptKey = Encoding.UTF8.GetBytes("CCODE_CRYPT_KEY_PLACEHOLDER_0000");
        /// <summary>
        /// Exact length required by ValidateCcode.
        /// </summary>
        private const int CcodeLength = 6;

        /// <summary>
        /// Получение ccode из локального хранилища. 
        /// Возвращает ccode или null
        /// </summary>
        public async Task<string> GetCcodeAsync()
        {
            var data = _permanentLocalSettings.GetDeviceDependentProperty<string>(this,
                _activeDevice.DeviceId, null, Ccode);

            
            // If nothing is saved for this device, null is returned without decrypting.
            if (data == null)
            {
                return null;
            }

            // The stored text must be the Base64 written by SaveCcodeAsync; any other text makes
            // Convert.FromBase64String throw FormatException.
            var encodedDataBytes = System.Convert.FromBase64String(data);
            var decodedDataBytes = await _cryptor.DecryptAsync(CryptKey, encodedDataBytes);
            return Encoding.UTF8.GetString(decodedDataBytes);
        }
        /// <summary>
        /// Сохранение ccode в локальном хранилище
        /// </summary>
        public async Task SaveCcodeAsync(string ccode)
        {
            // The steps are UTF-8 bytes, then encryption, then Base64, so the ciphertext fits a
            // string setting.
            var dataBytes = Encoding.UTF8.GetBytes(ccode);

            var encodedDataBytes = await _cryptor.EncryptAsync(CryptKey, dataBytes);
            var data = System.Convert.ToBase64String(encodedDataBytes);

            // Overwrites any earlier code saved for the same device id.
            _permanentLocalSettings.SetDeviceDependentProperty(this, _activeDevice.DeviceId, data, Ccode);
        }

        public bool ValidateCcode(string ccode)
        {
            
            // Checked in order: blank input, then length, then characters.
            if (string.IsNullOrWhiteSpace(ccode)) 
                return false;

            if (ccode.Length != CcodeLength)
                return false;

            // Accepts Latin letters, digits and the Cyrillic range А to я. For example, "ab12Cd"
            // passes, while "ab 12d" fails on the space.
            return Regex.IsMatch(ccode, @"^[0-9A-Za-zА-я]+$");
        }
    }

}
