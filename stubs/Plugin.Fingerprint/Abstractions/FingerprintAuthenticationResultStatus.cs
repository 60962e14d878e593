// Stand-in for the Plugin.Fingerprint package: how an authentication ended.
namespace Plugin.Fingerprint.Abstractions
{
    public enum FingerprintAuthenticationResultStatus
    {
        Succeeded,
        NotAvailable
    }
}
