/*
 * Code-behind for a popup page whose layout is defined in compiled XAML.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmRegistrationPage : PopupPage
    {
        public ConfirmRegistrationPage()
        {
            // Loads the XAML layout; elements named in it stay null until this call.
            InitializeComponent();
        }
    }
}
