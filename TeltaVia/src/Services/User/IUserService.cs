/*
 * Covers sign-in with credentials or as a demo account, and registration and password restore,
 * each followed by a confirmation call that takes a code. It also sends codes to a phone number
 * and updates profile fields. Logging out is synchronous and takes no CancellationToken.
 */
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Shared.User;

namespace TeltaVia.Services.User
{
    /// <summary>
    ///     Сервис пользователся и авторизации. 
    ///     Авторизация пользователя сохраняется на устройстве.
    /// </summary>
    public interface IUserService
    {
        Task LoginAsync(string username, string password, CancellationToken ct);
        Task LoginDemoAsync(CancellationToken ct);
        Task RegisterAsync(string fullName, string email, string phoneNumber, string password, CancellationToken ct);
        Task ConfirmRegistrationAsync(string password, string phoneNumber, string code, CancellationToken ct);
        void LogoutAsync();
        Task RestoreUserPasswordAsync(string username, string newPassword, CancellationToken ct);
        Task ConfirmRestoreUserPasswordAsync(string username, string code, CancellationToken ct);
        Task SendConfirmationCodeAsync(string phoneNumber, CancellationToken ct);
        /// <summary>
        /// The offset is passed as a long alongside the name and email, and the call returns the
        /// shared API User type.
        /// </summary>
        Task<TeltaVia.Api.Shared.User.User> UpdateUserInfo(string fullName, string email, long dateTimeOffset, CancellationToken ct);
    }
}
