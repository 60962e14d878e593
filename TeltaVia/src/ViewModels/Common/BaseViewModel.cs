/*
 * Base for view models. It takes the logger from App.Current at construction, so the application
 * object must exist first, and offers overridable InitializeAsync hooks that log and complete at
 * once.
 */
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Services.Logging;

namespace TeltaVia.ViewModels.Common
{
    public class BaseViewModel : NotifyPropertyChanged, IViewModelInitializable
    {
        protected readonly ILog _log;

        public BaseViewModel()
        {
            _log = App.Current._log;
        }

        public virtual Task InitializeAsync(CancellationToken ct)
        {
            _log.Debug(this, "InitializeAsync");
            return Task.FromResult(true);
        }

        /// <summary>
        /// The parameters are ignored and the call goes to the parameterless overload, so a
        /// subclass overriding only that overload still runs.
        /// </summary>
        public virtual Task InitializeAsync(CancellationToken ct, params object[] parameters)
        {
            _log.Debug(this, "InitializeAsync");
            return InitializeAsync(ct);
        }
    }
}
