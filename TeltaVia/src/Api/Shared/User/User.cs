using System.Collections.Generic;

namespace TeltaVia.Api.Shared.User
{
    /// <summary>
    /// The account. DateTimeOffset is the user's time zone in whole hours; Commands are server
    /// instructions to the app (e.g. "clearCache"); Parameters hold flags such as "isTest".
    /// </summary>
    public class User
    {
        public string Id { get; set; }

        public string UserName { get; set; }

        public string FullName { get; set; }

        public string Email { get; set; }

        public long DateTimeOffset { get; set; }

        public bool PhoneNumberConfirmed { get; set; }

        public string[] Commands { get; set; }

        public Dictionary<string, object> Parameters { get; set; }
    }
}
