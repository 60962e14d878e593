/*
 * Exposes the values the widget needs from the app's stored preferences: user credentials, API
 * token, hours offset and widget look under one namespace, and the active device under another. It
 * also holds a refresh-success flag and per-parameter widget visibility. Each property reads or
 * writes through PreferencesHelper on every access, so values are never cached in this object.
 * GetPasswordAsync recovers the plain password by Base64-decoding the stored text, decrypting it
 * with a fixed key and reading the bytes as UTF-8.
 */
using System.Text;
using System.Threading.Tasks;

namespace TeltaVia.Droid.Widget.Services
{
    public class AppDataService
    {
        /// <summary>
        /// Reads under this namespace return their given default (null or 0) when nothing has been
        /// stored for that key.
        /// </summary>
        private const string AppCurrentUserNamespace = "TeltaVia.Services.User.CurrentUser";
        private const string AppActiveDeviceNamespace = "TeltaVia.Services.Device.ActiveDevice";

        /// <summary>
        /// Username, Password, PasswordCopyForWidget and Token are each keyed by the property's own
        /// name and come back null when absent.
        /// </summary>
        public string Username => PreferencesHelper.GetPermanentAppProperty<string>(AppCurrentUserNamespace, null, nameof(Username));

        public string Password => PreferencesHelper.GetPermanentAppProperty<string>(AppCurrentUserNamespace, null, nameof(Password));

        public string PasswordCopyForWidget => PreferencesHelper.GetPermanentAppProperty<string>(AppCurrentUserNamespace, null, nameof(PasswordCopyForWidget));

        public string Token => PreferencesHelper.GetPermanentAppProperty<string>(AppCurrentUserNamespace, null, nameof(Token));

        /// <summary>
        /// 0 when unset. DeviceStateService passes this value in when it first builds its
        /// device-state client.
        /// </summary>
        public long HoursOffset => PreferencesHelper.GetPermanentAppProperty<long>(AppCurrentUserNamespace, default, nameof(HoursOffset));

        public string WidgetTheme
        {
            get => PreferencesHelper.GetPermanentAppProperty<string>(AppCurrentUserNamespace, null, nameof(WidgetTheme));
            set => PreferencesHelper.SetPermanentAppProperty(AppCurrentUserNamespace, value, nameof(WidgetTheme));
        }

        /// <summary>
        /// 0 when unset. WidgetService sends it to the widget as the ExtraOpacity extra, next to
        /// WidgetTheme.
        /// </summary>
        public int WidgetBackgroundOpacity
        {
            get => PreferencesHelper.GetPermanentAppProperty<int>(AppCurrentUserNamespace, default, nameof(WidgetBackgroundOpacity));
            set => PreferencesHelper.SetPermanentAppProperty(AppCurrentUserNamespace, value, nameof(WidgetBackgroundOpacity));
        }

        /// <summary>
        /// DeviceId and ObjectName use GetAppProperty rather than the permanent variant. An empty
        /// DeviceId makes every parameter-visibility check return false.
        /// </summary>
        public string DeviceId => PreferencesHelper.GetAppProperty<string>(AppActiveDeviceNamespace, null, nameof(DeviceId));

        public string ObjectName => PreferencesHelper.GetAppProperty<string>(AppActiveDeviceNamespace, null, nameof(ObjectName));

        /// <summary>
        /// Key bytes passed to every decryption in GetPasswordAsync. A stored password decrypts
        /// correctly only if it was encrypted with these same bytes.
        /// </summary>
        private readonly static byte[] StrongCipherKey = Encoding.UTF8.GetBytes("<CIPHER_KEY_PLACEHOLDER>");
        private TeltaVia.Services.Cryptography.ISimpleCryptor _cryptor;
        /// <summary>
        /// Created on first access and then reused for every later decryption.
        /// </summary>
        private TeltaVia.Services.Cryptography.ISimpleCryptor Cryptor
        {
            get
            {
                if (_cryptor != null)
                    return _cryptor;
                _cryptor = new TeltaVia.Services.Cryptography.SimpleCryptor();
                return _cryptor;
            }
        }

        public async Task<string> GetPasswordAsync()
        {
            // The widget copy is used only when Password is null. An empty string counts as
            // present and goes on to decoding.
            var rawPassword = Password ?? PasswordCopyForWidget;
            if (rawPassword == null)
                return null;
            // Stored text is Base64 of the cipher bytes. Malformed text makes FromBase64String
            // throw FormatException, which reaches the caller.
            var cipher = System.Convert.FromBase64String(rawPassword);

            var password = await Cryptor.DecryptAsync(StrongCipherKey, cipher);
            return Encoding.UTF8.GetString(password);
        }

        /// <summary>
        /// Separate namespace for the refresh flag. WidgetService clears it on start and stop and
        /// sets it on a successful refresh. While it is true, error updates are not sent.
        /// </summary>
        private const string WidgetNamespace = "TeltaVia.Droid.Widget.Services.IsWidgetSuccessfullUpdated";
        public bool IsWidgetSuccessfullUpdated
        {
            get => PreferencesHelper.GetPermanentAppProperty(WidgetNamespace, defaultValue:false, nameof(IsWidgetSuccessfullUpdated));
            set => PreferencesHelper.SetPermanentAppProperty(WidgetNamespace, value, nameof(IsWidgetSuccessfullUpdated));
        }

        private const string ParameterStateNamespace = "TeltaVia.ViewModels.State.ParameterStateViewModel";
        /// <summary>
        /// Builds the preference key from the active device id and the parameter key: device "42"
        /// and key "fuel" give "42.fuel.IsVisibleInWidget". The key is read from the
        /// parameter-state namespace, and false is returned when it is unset or either id is empty.
        /// </summary>
        public bool GetParameterStateIsVisibleInWidget(string parameterStateKey)
        {
            if (string.IsNullOrEmpty(DeviceId))
                return false;

            if (string.IsNullOrEmpty(parameterStateKey))
                return false;

            var preferenceTag = $"{DeviceId}.{parameterStateKey}.IsVisibleInWidget";
            var widgetVisibility = PreferencesHelper.GetPermanentAppProperty(ParameterStateNamespace, defaultValue: false, preferenceTag);
            return widgetVisibility;
        }
    }
}
