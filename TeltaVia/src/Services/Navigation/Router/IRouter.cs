/*
 * Navigates by URI string, either completing with no value or returning a TResult.
 */
using System.Threading;
using System.Threading.Tasks;

namespace TeltaVia.Services.Navigation.Router
{
    public interface IRouter
    {
        Task RouteAsync(string uri, CancellationToken ct);
        Task<TResult> RouteAsync<TResult>(string uri, CancellationToken ct);
    }
}
