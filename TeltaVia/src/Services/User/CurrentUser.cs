/*
 * Keeps the signed-in user's profile, flags and widget settings in persistent local settings. Each
 * property reads and writes straight through IPermanentLocalSettings, passing this instance, and
 * the object holds no copy of its own. Password and PIN work differently: they are turned into
 * UTF-8 bytes, encrypted by ISimpleCryptor with one static key, and stored as Base64 text under an
 * explicitly named setting, and their getters reverse those steps in the opposite order.
 */
using System.Text;
using System.Threading.Tasks;
using TeltaVia.Services.Cryptography;
using TeltaVia.Services.Storage.PermanentLocalSettings;
using static System.Convert;

namespace TeltaVia.Services.User
{
    public class CurrentUser : ICurrentUser
    {
        /// <summary>
        /// Password and PIN share this key for both encryption and decryption, so a stored value
        /// can only be read back with the key it was written with.
        /// </summary>
        private static readonly byte[] StrongCipherKey = Encoding.UTF8.GetBytes("<CIPHER_KEY_PLACEHOLDER>");
        private readonly ISimpleCryptor _cryptor;
        private readonly IPermanentLocalSettings _permanentLocalSettings;

        public CurrentUser(
            ISimpleCryptor cryptor,
            IPermanentLocalSettings permanentLocalSettings)
        {
            _cryptor = cryptor;
            _permanentLocalSettings = permanentLocalSettings;
        }

        public string UserId
        {
            get => _permanentLocalSettings.GetProperty<string>(this);
            set => _permanentLocalSettings.SetProperty(this, value);
        }

        public string Token
        {
            get => _permanentLocalSettings.GetProperty<string>(this);
            set => _permanentLocalSettings.SetProperty(this, value);
        }

        /// <summary>
        /// Like IsPhoneNumberConfirmed, this passes true as its default value, while
        /// RememberPassword, IsTest, IsDemoAccount and IsAltAuthByPin pass false.
        /// </summary>
        public bool IsFirstRun
        {
            get => _permanentLocalSettings.GetProperty(this, true);
            set => _permanentLocalSettings.SetProperty(this, value);
        }

        public bool IsPhoneNumberConfirmed
        {
            get => _permanentLocalSettings.GetProperty(this, true);
            set => _permanentLocalSettings.SetProperty(this, value);
        }

        public long HoursOffset
        {
            // The default 0L makes the generic type long, matching the long the setter stores; a
            // plain 0 would infer int.
            get => _permanentLocalSettings.GetProperty(this, 0L);
            set => _permanentLocalSettings.SetProperty(this, value);
        }

        public string Username
        {
            get => _permanentLocalSettings.GetProperty<string>(this);
            set => _permanentLocalSettings.SetProperty(this, value);
        }

        public string Email
        {
            get => _permanentLocalSettings.GetProperty<string>(this);
            set => _permanentLocalSettings.SetProperty(this, value);
        }

        public string FullName
        {
            get => _permanentLocalSettings.GetProperty<string>(this);
            set => _permanentLocalSettings.SetProperty(this, value);
        }

        public bool RememberPassword
        {
            get => _permanentLocalSettings.GetProperty(this, false);
            set => _permanentLocalSettings.SetProperty(this, value);
        }

        public bool IsTest
        {
            get => _permanentLocalSettings.GetProperty(this, false);
            set => _permanentLocalSettings.SetProperty(this, value);
        }

        public string ClearCacheDateTime
        {
            get => _permanentLocalSettings.GetProperty<string>(this);
            set => _permanentLocalSettings.SetProperty(this, value);
        }

        public bool IsDemoAccount
        {
            get => _permanentLocalSettings.GetProperty(this, false);
            set => _permanentLocalSettings.SetProperty(this, value);
        }

        /// <summary>
        /// Reads the Base64 text under "Password", decodes it, decrypts it with StrongCipherKey and
        /// turns the bytes back into a UTF-8 string. A missing value returns null without calling
        /// the cryptor, and text that is not valid Base64 makes FromBase64String throw
        /// FormatException.
        /// </summary>
        public async Task<string> GetPasswordAsync()
        {
            var storedPassword = _permanentLocalSettings.GetProperty<string>(this, null, "Password");
            if (storedPassword is null)
            {
                return null;
            }

            var bytes = FromBase64String(storedPassword);
            // ConfigureAwait(false) lets the remaining step run off the caller's context, and that
            // step is only UTF-8 decoding, which needs no UI thread.
            var unsecure = await _cryptor.DecryptAsync(StrongCipherKey, bytes).ConfigureAwait(continueOnCapturedContext: false);
            return Encoding.UTF8.GetString(unsecure);
        }

        /// <summary>
        /// For "abc", the UTF-8 bytes 61 62 63 are encrypted and the result is stored as Base64
        /// under both "Password" and "PasswordCopyForWidget". A null password writes null to
        /// "Password" only and leaves the widget copy as it was.
        /// </summary>
        public async Task SetPasswordAsync(string password)
        {
            if (password is null)
            {
                _permanentLocalSettings.SetProperty<string>(this, null, "Password");
                return;
            }

            var bytes = Encoding.UTF8.GetBytes(password);
            var secure = ToBase64String(await _cryptor.EncryptAsync(StrongCipherKey, bytes).ConfigureAwait(continueOnCapturedContext: false));
            _permanentLocalSettings.SetProperty(this, secure, "Password");
            // Holds the same encrypted text as "Password", under a second setting name.
            _permanentLocalSettings.SetProperty(this, secure, "PasswordCopyForWidget");
        }

        public string WidgetTheme
        {
            get => _permanentLocalSettings.GetProperty<string>(this);
            set => _permanentLocalSettings.SetProperty(this, value);
        }

        public int WidgetBackgroundOpacity
        {
            get => _permanentLocalSettings.GetProperty(this, 0);
            set => _permanentLocalSettings.SetProperty(this, value);
        }

        public bool IsAltAuthByPin
        {
            get => _permanentLocalSettings.GetProperty(this, false);
            set => _permanentLocalSettings.SetProperty(this, value);
        }

        public int AltAuthForceCount
        {
            get => _permanentLocalSettings.GetProperty(this, 0);
            set => _permanentLocalSettings.SetProperty(this, value);
        }

        /// <summary>
        /// Mirrors GetPasswordAsync for the "Pin" setting with the same key, but awaits without
        /// ConfigureAwait, so it resumes on the captured context.
        /// </summary>
        public async Task<string> GetPinAsync()
        {
            var storedPin = _permanentLocalSettings.GetProperty<string>(this, null, "Pin");
            if (storedPin is null)
            {
                return null;
            }

            var bytes = FromBase64String(storedPin);
            var unsecure = await _cryptor.DecryptAsync(StrongCipherKey, bytes);
            return Encoding.UTF8.GetString(unsecure);
        }

        /// <summary>
        /// Unlike SetPasswordAsync, this writes the PIN under one name only, and a null PIN clears
        /// "Pin" without touching the cryptor.
        /// </summary>
        public async Task SetPinAsync(string pin)
        {
            if (pin is null)
            {
                _permanentLocalSettings.SetProperty<string>(this, null, "Pin");
                return;
            }

            var bytes = Encoding.UTF8.GetBytes(pin);
            var secure = ToBase64String(await _cryptor.EncryptAsync(StrongCipherKey, bytes));
            _permanentLocalSettings.SetProperty(this, secure, "Pin");
        }
    }
}
