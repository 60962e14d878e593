/*
 * Shows a long toast on the current activity, posting the work to the UI thread so callers may
 * invoke it from any thread.
 */
using Android.Widget;
using Plugin.CurrentActivity;
using TeltaVia.Services.UserInteraction;
using Xamarin.Essentials;

namespace TeltaVia.Droid.Services
{
    public class AndroidToastPresenter : IToastPresenter
    {
        private readonly ICurrentActivity _currentActivity;

        public AndroidToastPresenter(ICurrentActivity currentActivity)
        {
            _currentActivity = currentActivity;
        }

        public void ShowToast(string text)
        {
            try
            {
                // The toast is created and shown on the main thread; the try block only covers
                // posting the action.
                MainThread.BeginInvokeOnMainThread(()=>
                {
                    // Uses whichever activity is current when the posted action runs.
                    var toast = Toast.MakeText(_currentActivity.Activity, text, ToastLength.Long);
                    toast.Show();
                });
            }
            catch
            {
                // ignored
            }
        }
    }
}
