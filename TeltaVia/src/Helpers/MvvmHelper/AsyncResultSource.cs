/*
 * Wraps a TaskCompletionSource so one side can await a result while another supplies it or cancels
 * it. Both setters use the Try methods, so only the first SetResult or SetCanceled call takes
 * effect and later calls are ignored.
 */
using System.Threading.Tasks;

namespace TeltaVia.Helpers.MvvmHelper
{
    public class AsyncResultSource<TResult>
    {
        private readonly TaskCompletionSource<TResult> _tcs;

        public AsyncResultSource()
        {
            _tcs = new TaskCompletionSource<TResult>();
            // With this default, cancelling completes the task with default(TResult) rather than
            // leaving it canceled.
            this.ReturnDefaultIfCancel = true;
        }

        public bool ReturnDefaultIfCancel { get; set; }

        public Task<TResult> GetResultAsync()
        {
            return _tcs.Task;
        }

        public void SetResult(TResult result)
        {
            _tcs.TrySetResult(result);
        }

        public void SetCanceled()
        {
            if (ReturnDefaultIfCancel)
            {
                _tcs.TrySetResult(default(TResult));
            }
            else
            {
                _tcs.TrySetCanceled();
            }
        }
    }
}
