/*
 * Code-behind for a compiled XAML page typed to AuthSettingsGroupPageViewModel through
 * BaseContentPage; it only builds its markup.
 */
using TeltaVia.ViewModels.Settings.Auth;
using TeltaVia.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Settings.Auth
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthSettingsGroupPage : BaseContentPage<AuthSettingsGroupPageViewModel>
    {
        public AuthSettingsGroupPage()
        {
            // Creates the controls declared in the XAML; they are unavailable before this call.
            InitializeComponent();
        }
    }
}
