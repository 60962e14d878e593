/*
 * Shows a popup page whose content comes from its compiled XAML markup.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace TeltaVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CCodePage : PopupPage
    {
        public CCodePage()
        {
            // Builds the XAML-defined controls; named elements are unset before this call.
            InitializeComponent();
        }
    }
}
