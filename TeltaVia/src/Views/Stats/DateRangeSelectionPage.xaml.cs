/*
 * Code-behind for a popup page whose XAML layout is compiled at build time.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Stats
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateRangeSelectionPage : PopupPage
    {
        public DateRangeSelectionPage()
        {
            // Builds the XAML-declared controls, so they exist only after this call.
            InitializeComponent();
        }
    }
}
