using System.Threading;
using System.Threading.Tasks;

namespace TeltaVia.Services.AppActions
{
    /// <summary>
    /// Contract for refreshing the launcher shortcuts from the quick-access commands.
    /// </summary>
    public interface IAppActionsService
    {
        Task UpdateAppActions(CancellationToken ct);
    }
}
