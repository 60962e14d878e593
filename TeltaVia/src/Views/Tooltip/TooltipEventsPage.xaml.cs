/*
 * A popup page from the Rg.Plugins.Popup library, with its content declared in compiled XAML.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Tooltip {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class TooltipEventsPage : Rg.Plugins.Popup.Pages.PopupPage {

        public TooltipEventsPage() {
            // Builds the XAML layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
