using System.Threading;
using System.Threading.Tasks;

namespace TeltaVia.ViewModels.Common
{
    /// <summary>
    /// A view model the presenter initializes after it is bound, optionally with parameters.
    /// </summary>
    public interface IViewModelInitializable
    {
        Task InitializeAsync(CancellationToken ct);
        Task InitializeAsync(CancellationToken ct, params object[] parameters);
    }
}
