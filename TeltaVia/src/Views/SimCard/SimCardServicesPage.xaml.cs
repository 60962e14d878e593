/*
 * Code-behind for a compiled-XAML page whose generic base page is parameterized with
 * SimCardServicesPageViewModel.
 */
using TeltaVia.Models.SimCard;
using TeltaVia.ViewModels.SimCard;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.SimCard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SimCardServicesPage : Common.BaseContentPage<SimCardServicesPageViewModel>
    {
        public SimCardServicesPage()
        {
            // Builds the controls declared in the page's XAML; they cannot be used before this
            // call.
            InitializeComponent();
        }
    }
}
