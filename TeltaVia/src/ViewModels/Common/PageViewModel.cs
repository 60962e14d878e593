/*
 * Adds pause and resume hooks that do nothing and return already-completed tasks.
 */
using System.Threading.Tasks;

namespace TeltaVia.ViewModels.Common
{
    public class PageViewModel : BaseViewModel
    {
        internal virtual Task PauseAsync() => Task.FromResult(true);
        internal virtual Task ResumeAsync() => Task.FromResult(true);
    }
}
