// Stand-in for the Plugin.Fingerprint package: the kind of biometric sensor.
namespace Plugin.Fingerprint.Abstractions
{
    public enum AuthenticationType
    {
        None,
        Fingerprint,
        Face
    }
}
