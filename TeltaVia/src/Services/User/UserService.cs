/*
 * Handles sign-in, demo sign-in, registration with code confirmation, password recovery and
 * profile updates against the server API. SetSessionToken keeps the token on the stored current
 * user and on the shared HTTP client the same. Each sign-in clears the old token before
 * authenticating and then stores the returned one. Sign-ins copy the returned profile into the
 * current user and may resynchronize the active device, clearing its dependent data. The
 * notification token is posted only when the phone number is confirmed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Methods;
using TeltaVia.Services.Device;
using TeltaVia.Services.UserInteraction;
using TeltaVia.Api.Services;
using TeltaVia.Helpers;
using Xamarin.Essentials;
using System.Linq;
using TeltaVia.Api.Shared.User;

namespace TeltaVia.Services.User
{
    public class UserService : IUserService
    {
        private readonly IHttpClientBase _httpClient;
        private readonly ICurrentUser _currentUser;
        private readonly IActiveDevice _activeDevice;
        private readonly INotificationService _notificationService;

        private readonly AuthenticateUserMethod _authenticateUserMethod;
        private readonly RegisterUserMethod _registerUserMethod;
        private readonly SendConfirmationCodeMethod _sendConfirmationCodeMethod;
        private readonly ConfirmRegistrationMethod _confirmRegistrationMethod;
        private readonly RestoreUserPasswordMethod _restoreUserPasswordMethod;
        private readonly ConfirmRestoreUserPasswordMethod _confirmRestoreUserPasswordMethod;
        private readonly PutUserMethod _putUserMethod;

        /// <summary>
        /// Server command that, when found in the user's Commands, triggers a device resync that
        /// clears device-dependent data.
        /// </summary>
        private const string ClearCacheAggregatorCommand = "clearCache";
        /// <summary>
        /// Key looked up in the user's Parameters to set IsTest.
        /// </summary>
        private const string IsTestParameter = "isTest";

        public UserService(IHttpClientBase httpClient, ICurrentUser currentUser, IActiveDevice activeDevice, INotificationService notificationService)
        {
            _httpClient = httpClient;
            _currentUser = currentUser;
            _activeDevice = activeDevice;
            _notificationService = notificationService;

            // The API method objects are created here instead of being injected, and all of them
            // share the one HTTP client whose Token SetSessionToken sets.
            _authenticateUserMethod = new AuthenticateUserMethod(httpClient);
            _registerUserMethod = new RegisterUserMethod(httpClient);
            _sendConfirmationCodeMethod = new SendConfirmationCodeMethod(httpClient);
            _confirmRegistrationMethod = new ConfirmRegistrationMethod(httpClient);
            _restoreUserPasswordMethod = new RestoreUserPasswordMethod(httpClient);
            _confirmRestoreUserPasswordMethod = new ConfirmRestoreUserPasswordMethod(httpClient);
            _putUserMethod = new PutUserMethod(httpClient);
        }

        public async Task LoginAsync(string username, string password, CancellationToken ct)
        {
            username = PhoneNumberHelper.ToApiPhoneNumber(username);
            var storedPassword = await _currentUser.GetPasswordAsync().ConfigureAwait(false);
            // An account counts as the previous one only if both the normalized username and the
            // stored password match. This result decides offline access and whether device data is
            // reset.
            var isPreviousUserAccount = _currentUser.Username == username && storedPassword == password;

            // Leaving the demo account always counts as a change of account. Offline sign-in is
            // then refused, and online sign-in clears the device data. The demo flag is dropped
            // even if that later throws.
            if (_currentUser.IsDemoAccount)
            {
                _currentUser.IsDemoAccount = false;
                isPreviousUserAccount = false;
            }

            // Offline, only the stored account can go on. It returns without contacting the server
            // and keeps the existing token and profile. Any other account gets an exception.
            if (!ConnectivityHelper.HasInternetConnection())
            {
                if (isPreviousUserAccount)
                    return;
                throw new Exception("Пользователь с таким логином и паролем не найден");
            }

            // The old token is cleared before authenticating, so if the request fails, no earlier
            // session token remains.
            SetSessionToken(null);
            var authRequest = new AuthenticateUserMethod.Request
            {
                Username = username,
                Password = password,
                ClientType = DeviceInfo.Platform.ToString(),
                Environment =
                    $"clientVersion: {VersionTracking.CurrentVersion};"
            };

            var response = await _authenticateUserMethod.ExecuteAsync(authRequest, ct).ConfigureAwait(false);
            SetSessionToken(response.Token);

            // If the server returns no user, the profile, password and device data stay as they
            // were, and only the new token is kept.
            if (response.User != null)
            {
                _currentUser.HoursOffset = response.User.DateTimeOffset;
                _currentUser.UserId = response.User.Id;
                _currentUser.Username = username;
                _currentUser.Email = response.User.Email;
                _currentUser.FullName = response.User.FullName;
                _currentUser.IsPhoneNumberConfirmed = response.User.PhoneNumberConfirmed;
                _currentUser.IsTest = GetIsTestParameter(response.User);

                // The password is saved only after the server accepts it, and the next
                // previous-account check compares against it.
                await _currentUser.SetPasswordAsync(password).ConfigureAwait(false);
                // Device data is reset when the server sends the clear-cache command, or when the
                // signed-in account differs from the stored one.
                if (AggregatorHasSendClearCacheCommand(response.User.Commands))
                    await _activeDevice.SynchronizeActiveDeviceAsync(ActiveDeviceSynchronizeType.UpdateAndClearAllActiveDeviceDependentData, ct).ConfigureAwait(false);
                if (!isPreviousUserAccount)
                    await _activeDevice.SynchronizeActiveDeviceAsync(ActiveDeviceSynchronizeType.UpdateAndClearAllActiveDeviceDependentData, ct).ConfigureAwait(false);
            }

            // Uses the stored flag, which may come from an earlier session if this response had no
            // user.
            if (_currentUser.IsPhoneNumberConfirmed)
                await _notificationService.PostNotificationToken(ct);
        }

        /// <summary>
        /// Signs in with fixed demo credentials. The password is not remembered, and IsDemoAccount
        /// is set so the next real login counts as a change of account. The device is always
        /// resynchronized with its data cleared, even when no user comes back.
        /// </summary>
        public async Task LoginDemoAsync(CancellationToken ct)
        {
            const string username = "demo";
            const string password = "password1";
            SetSessionToken(null);
            var authRequest = new AuthenticateUserMethod.Request
            {
                Username = username,
                Password = password,
                ClientType = DeviceInfo.Platform.ToString(),
                Environment =
                    $"clientVersion: {VersionTracking.CurrentVersion};"
            };

            var response = await _authenticateUserMethod.ExecuteAsync(authRequest, ct).ConfigureAwait(false);
            SetSessionToken(response.Token);

            if (response.User != null)
            {
                _currentUser.HoursOffset = response.User.DateTimeOffset;
                _currentUser.FullName = response.User.FullName;
                _currentUser.UserId = response.User.Id;
                _currentUser.RememberPassword = false;
                _currentUser.IsDemoAccount = true;
            }

            await _activeDevice.SynchronizeActiveDeviceAsync(ActiveDeviceSynchronizeType.UpdateAndClearAllActiveDeviceDependentData, ct).ConfigureAwait(false);
        }

        public async Task RegisterAsync(string fullName, string email, string phoneNumber, string password, CancellationToken ct)
        {
            // The normalized number is also where the confirmation code is sent below.
            phoneNumber = PhoneNumberHelper.ToApiPhoneNumber(phoneNumber);

            var registrationData = new RegisterUserMethod.Request
            {
                FullName = fullName,
                Email = email,
                UserName = phoneNumber, //API не поддерживает другой формат логина
                PhoneNumber = phoneNumber,
                Password = password,
                DateTimeOffset = GetLocalTimeZomeHoursOffset()
            };

            // The token from registration is set before the code is requested, and a failure in
            // either call reaches the caller.
            var response = await _registerUserMethod.ExecuteAsync(registrationData, ct).ConfigureAwait(false);
            SetSessionToken(response.Token);
            await SendConfirmationCodeAsync(phoneNumber, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Unlike LoginAsync, this takes the username from the server response. It resets device
        /// data only on the server's clear-cache command, not on a change of account.
        /// </summary>
        public async Task ConfirmRegistrationAsync(string password, string phoneNumber, string code, CancellationToken ct)
        {
            phoneNumber = PhoneNumberHelper.ToApiPhoneNumber(phoneNumber);

            var registrationData = new ConfirmRegistrationMethod.Request
            {
                PhoneNumber = phoneNumber,
                Code = code
            };

            var response = await _confirmRegistrationMethod.ExecuteAsync(registrationData, ct).ConfigureAwait(false);
            SetSessionToken(response.Token);
            if (response.User != null)
            {
                _currentUser.HoursOffset = response.User.DateTimeOffset;
                _currentUser.UserId = response.User.Id;
                _currentUser.Username = response.User.UserName;
                _currentUser.Email = response.User.Email;
                _currentUser.FullName = response.User.FullName;
                _currentUser.IsPhoneNumberConfirmed = response.User.PhoneNumberConfirmed;
                _currentUser.IsTest = GetIsTestParameter(response.User);

                await _currentUser.SetPasswordAsync(password);
                if (AggregatorHasSendClearCacheCommand(response.User.Commands))
                    await _activeDevice.SynchronizeActiveDeviceAsync(ActiveDeviceSynchronizeType.UpdateAndClearAllActiveDeviceDependentData, ct).ConfigureAwait(false);
            }

            if (_currentUser.IsPhoneNumberConfirmed)
                await _notificationService.PostNotificationToken(ct);
        }

        /// <summary>
        /// Only drops the session token. The stored profile and password stay, so an offline
        /// LoginAsync with the same credentials still succeeds.
        /// </summary>
        public void LogoutAsync()
        {
            SetSessionToken(null);
        }

        public async Task RestoreUserPasswordAsync(string username, string newPassword, CancellationToken ct)
        {
            username = PhoneNumberHelper.ToApiPhoneNumber(username);
            // Blank input, checked after normalization, returns with no request and no error, so
            // callers cannot tell it apart from success.
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(newPassword))
                return;

            var restoreUserPasswordRequest = new RestoreUserPasswordMethod.Request
            {
                Login = username,
                NewPassword = newPassword
            };
            await _restoreUserPasswordMethod.ExecuteAsync(restoreUserPasswordRequest, ct).ConfigureAwait(false);
        }

        public async Task ConfirmRestoreUserPasswordAsync(string username, string code, CancellationToken ct)
        {
            username = PhoneNumberHelper.ToApiPhoneNumber(username);
            // Returns silently in the same way when the login or the code is blank.
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(code))
                return;

            var restoreUserPasswordRequest = new ConfirmRestoreUserPasswordMethod.Request
            {
                Login = username,
                Code = code
            };
            await _confirmRestoreUserPasswordMethod.ExecuteAsync(restoreUserPasswordRequest, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends the number exactly as given. RegisterAsync passes one that is already normalized,
        /// and other callers get no normalization here.
        /// </summary>
        public async Task SendConfirmationCodeAsync(string phoneNumber, CancellationToken ct)
        {
            var confirmationCodeData = new SendConfirmationCodeMethod.Request
            {
                PhoneNumber = phoneNumber
            };
            await _sendConfirmationCodeMethod.ExecuteAsync(confirmationCodeData, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Takes the whole-hour part of the local zone's base offset, without daylight saving.
        /// UTC+05:30 gives 5 and UTC-03:30 gives -3. Any failure while reading the zone gives 0.
        /// </summary>
        private int GetLocalTimeZomeHoursOffset()
        {
            try
            {
                var hoursOffset = TimeZoneInfo.Local.BaseUtcOffset;
                return hoursOffset.Hours;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Passing null clears the token on both the current user and the HTTP client.
        /// </summary>
        private void SetSessionToken(string token)
        {
            _currentUser.Token = token;
            _httpClient.Token = token;
        }

        /// <summary>
        /// A null or empty list means the command is absent. Otherwise the command must match
        /// exactly, using the case-sensitive ordinal comparison of string.Equals.
        /// </summary>
        private bool AggregatorHasSendClearCacheCommand(string[] commands)
        {
            if (commands == null || commands.Length == 0)
                return false;

            return commands.Any(s => s.Equals(ClearCacheAggregatorCommand));
        }

        /// <summary>
        /// A missing user, parameter set or key all give false. The value goes through
        /// Convert.ToBoolean, so "True" gives true, while a value that cannot be converted throws
        /// inside the try and also gives false.
        /// </summary>
        private bool GetIsTestParameter(Api.Shared.User.User user)
        {
            if (user?.Parameters == null || !user.Parameters.ContainsKey(IsTestParameter))
                return false;

            if(!user.Parameters.TryGetValue(IsTestParameter, out var isTestValue))
                return false;

            try
            {
                return Convert.ToBoolean(isTestValue);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the profile under the stored user id and returns the server's user. The current
        /// user's stored fields are not updated here.
        /// </summary>
        public async Task<Api.Shared.User.User> UpdateUserInfo(string fullName, string email, long dateTimeOffset, CancellationToken ct)
        {
            var request = new PutUserMethod.Request
            {
                Id = _currentUser.UserId,
                FullName = fullName,
                Email = email,
                DateTimeOffset = dateTimeOffset
            };

            return await _putUserMethod.ExecuteAsync(request, ct);
        }
    }
}
