/*
 * Code-behind for a settings page whose XAML is compiled at build time, with its view model type
 * given to the generic base page.
 */
using TeltaVia.ViewModels.Settings.Auth;
using TeltaVia.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AiForms.Renderers;

namespace TeltaVia.Views.Settings.Auth
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountSettingsGroupPage : BaseContentPage<AccountSettingsGroupPageViewModel>
    {
        public AccountSettingsGroupPage()
        {
            // Builds the controls declared in the XAML, so elements named there are usable only
            // after this call.
            InitializeComponent();
        }
    }
}
