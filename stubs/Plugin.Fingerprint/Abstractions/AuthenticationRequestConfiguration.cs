// Stand-in for the Plugin.Fingerprint package: what the authentication dialog shows and allows.
namespace Plugin.Fingerprint.Abstractions
{
    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }

        public string Reason { get; }

        public bool AllowAlternativeAuthentication { get; set; }
    }
}
