/*
 * Code-behind for a popup page, shown through Rg.Plugins.Popup, whose layout is defined in
 * compiled XAML.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Maps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeozoneSetupPage : PopupPage
    {
        public GeozoneSetupPage()
        {
            // Builds the XAML-defined controls; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
