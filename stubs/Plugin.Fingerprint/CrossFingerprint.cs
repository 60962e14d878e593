// Stand-in for the Plugin.Fingerprint package: the phone's biometric sensor, of which this phone has none.
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; } = new NoSensorFingerprint();
    }
}
