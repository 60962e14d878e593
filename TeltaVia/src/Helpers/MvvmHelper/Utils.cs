using System;
using System.Threading.Tasks;

namespace TeltaVia.Helpers.MvvmHelper
{
    public static class Utils
    {
        /// <summary>
        /// Runs the task without awaiting it; an exception it ends with goes to onException
        /// instead of being lost or thrown.
        /// </summary>
        public static async void SafeFireAndForget(this Task task, Action<Exception> onException = null, bool continueOnCapturedContext = false)
        {
            try
            {
                await task.ConfigureAwait(continueOnCapturedContext);
            }
            catch (Exception ex) when (onException != null)
            {
                onException(ex);
            }
        }
    }
}
