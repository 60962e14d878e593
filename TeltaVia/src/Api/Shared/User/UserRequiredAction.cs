using System.Collections.Generic;

namespace TeltaVia.Api.Shared.User
{
    /// <summary>
    /// What the server needs from the user before it carries out a request (the body of a 412
    /// answer). Type holds a UserActionTypeEnum name; Devices and Providers are the choices offered.
    /// </summary>
    public class UserRequiredAction
    {
        public string Type { get; set; }

        public string Message { get; set; }

        public string CapchaUri { get; set; }

        public string CapchaId { get; set; }

        public List<ExternalDevice> Devices { get; set; }

        public List<string> Providers { get; set; }

        public enum UserActionTypeEnum
        {
            None,
            ChangePassword,
            EnterCapcha,
            EnterSms,
            MultidevicesOrSelectToAdd,
            Providers,
            Capcha,
            SMSCode
        }
    }
}
