// Stand-in for the Plugin.Fingerprint package: the outcome of an authentication.
namespace Plugin.Fingerprint.Abstractions
{
    public class FingerprintAuthenticationResult
    {
        public FingerprintAuthenticationResult(FingerprintAuthenticationResultStatus status)
        {
            Status = status;
        }

        public FingerprintAuthenticationResultStatus Status { get; }

        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;
    }
}
