/*
 * Xamarin.Forms page for SIM card orders, compiled from XAML and typed to
 * SimCardOrdersPageViewModel through its base class.
 */
using TeltaVia.ViewModels.SimCard;
using TeltaVia.Views.Common;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.SimCard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SimCardOrdersPage : BaseContentPage<SimCardOrdersPageViewModel>
    {
        public SimCardOrdersPage()
        {
            // Builds the controls declared in the XAML; nothing in the layout exists until this
            // runs.
            InitializeComponent();
        }
    }
}
