/*
 * Code-behind for a popup page whose layout comes entirely from compiled XAML, adding no behavior
 * of its own.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Settings.Auth
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeDevicePhoneNumberPage : PopupPage
    {
        public ChangeDevicePhoneNumberPage()
        {
            // Builds the controls declared in the XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
