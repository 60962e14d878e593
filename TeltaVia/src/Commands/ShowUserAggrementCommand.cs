using Xamarin.Essentials;
using Xamarin.Forms;

namespace TeltaVia.Commands
{
    /// <summary>
    /// Opens the user agreement (AppSettings.UserAgreementUri) in the external browser.
    /// </summary>
    public class ShowUserAggrementCommand : Command
    {
        public ShowUserAggrementCommand()
            : base(async () => await Browser.OpenAsync(AppSettings.UserAgreementUri, BrowserLaunchMode.External))
        {
        }
    }
}
