using System;
using TeltaVia.Api.Shared.User;

namespace TeltaVia.Api.Exceptions
{
    /// <summary>
    /// The server wants the user to act (captcha, SMS code, a choice, a password) before it
    /// carries out the request.
    /// </summary>
    public class UserRequiredActionException : Exception
    {
        public UserRequiredActionException(UserRequiredAction userRequiredAction)
            : base(userRequiredAction?.Message)
        {
            UserActionModel = userRequiredAction;
        }

        public UserRequiredAction UserActionModel { get; }
    }
}
