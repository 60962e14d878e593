
/*
 * Exposes a get-only AsyncResultSource typed by TResult, which has no constraints.
 */
namespace TeltaVia.ViewModels.Common
{
    public interface IResultPageViewModel<TResult>
    {
        AsyncResultSource<TResult> ResultSource { get; }
    }
}
