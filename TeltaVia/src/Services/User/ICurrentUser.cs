/*
 * Holds the current user's identity, session and preference values as read-write properties. The
 * password and the PIN are the only values exposed through async getters and setters rather than
 * plain properties. HoursOffset is a long, while WidgetBackgroundOpacity and AltAuthForceCount are
 * ints.
 */
using System.Threading.Tasks;

namespace TeltaVia.Services.User
{
    public interface ICurrentUser
    {
        string UserId { get; set; }
        string Token { get; set; }
        bool IsFirstRun { get; set; }
        bool IsPhoneNumberConfirmed { get; set; }
        long HoursOffset { get; set; }

        string Username { get; set; }
        string Email { get; set; }
        string FullName { get; set; }
        bool RememberPassword { get; set; }
        bool IsTest { get; set; }
        string ClearCacheDateTime { get; set; }
        bool IsDemoAccount { set; get; }

        Task<string> GetPasswordAsync();
        Task SetPasswordAsync(string password);


        string WidgetTheme { get; set; }
        int WidgetBackgroundOpacity { get; set; }

        bool IsAltAuthByPin { get; set; }
        int AltAuthForceCount { get; set; }
        Task<string> GetPinAsync();
        Task SetPinAsync(string pin);
    }
}
