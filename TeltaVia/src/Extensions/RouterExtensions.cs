using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Services.Navigation.Router;

namespace TeltaVia.Extensions
{
    public static class RouterExtensions
    {
        /// <summary>
        /// Opens the login page and completes once the user has signed in.
        /// </summary>
        public static Task RouteToLoginAsync(this IRouter router)
        {
            return router.RouteAsync<bool>(Routes.Login(), CancellationToken.None);
        }

        /// <summary>
        /// Opens the PIN page ("Authentication" or "Registration") and completes once it succeeds.
        /// </summary>
        public static Task RouteToAltAuthAsync(this IRouter router, string type)
        {
            return router.RouteAsync<bool>(Routes.AltAuth(type), CancellationToken.None);
        }
    }
}
