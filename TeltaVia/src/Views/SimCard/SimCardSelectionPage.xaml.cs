/*
 * Code-behind for a popup page whose layout comes entirely from its XAML, compiled at build time.
 */
using MonkeyCache;
using Rg.Plugins.Popup.Pages;
using TeltaVia.Services;
using TeltaVia.Services.Commands;
using TeltaVia.ViewModels.SimCard;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TeltaVia.Models.SimCard;

namespace TeltaVia.Views.SimCard
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class SimCardSelectionPage : PopupPage
    {
        public SimCardSelectionPage()
        {
            // Builds the XAML-defined controls; any element named in the XAML stays null until
            // this runs.
            InitializeComponent();
        }
    }
}
