/*
 * Shows alerts, confirmations and action sheets on the app's home page. Each call is run on the
 * main thread through MainThread.InvokeOnMainThreadAsync, so callers may invoke these methods from
 * background code.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TeltaVia.Services.UserInteraction
{
    public class UserInteraction: IUserInteraction
    {
        /// <summary>
        /// Resolves to true when the ok button is tapped and to false for cancel.
        /// </summary>
        public Task<bool> ShowConfirmationAsync(string message, string title, string ok = "OK", string cancel = "Cancel")
        {
            return MainThread.InvokeOnMainThreadAsync(() => ((Page)App.Current.HomePage).DisplayAlert(title, message, ok, cancel));
        }

        public Task ShowAlertAsync(string message, string title = null, string ok = "OK")
        {
            return MainThread.InvokeOnMainThreadAsync(() => ((Page)App.Current.HomePage).DisplayAlert(title, message, ok));
        }

        public Task<string> DisplayActionSheetAsync(string title, string cancel, string destruction, params string[] buttons)
        {
            // Resolves to the text of the tapped button, and the cast throws if HomePage is not a
            // Page.
            return MainThread.InvokeOnMainThreadAsync(() => ((Page)App.Current.HomePage).DisplayActionSheet(title, cancel, destruction, buttons));
        }
    }
}
