// Stand-in for the Plugin.Fingerprint package: a phone with no biometric sensor, so authentication never succeeds.
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public class NoSensorFingerprint : IFingerprint
    {
        public Task<AuthenticationType> GetAuthenticationTypeAsync()
        {
            return Task.FromResult(AuthenticationType.None);
        }

        /// <summary>
        /// Flag ignored; the Android plugin reports Available with it given a secure screen lock.
        /// </summary>
        public Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false)
        {
            return Task.FromResult(FingerprintAvailability.NoSensor);
        }

        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(new FingerprintAuthenticationResult(FingerprintAuthenticationResultStatus.NotAvailable));
        }
    }
}
