// Stand-in for the Plugin.Fingerprint package: whether biometric authentication can be used.
namespace Plugin.Fingerprint.Abstractions
{
    public enum FingerprintAvailability
    {
        Available,
        NoSensor
    }
}
