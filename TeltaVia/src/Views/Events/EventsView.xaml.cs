/*
 * Code-behind for a compiled-XAML page whose generic base class ties it to the events page view
 * model.
 */
using TeltaVia.Views.Common;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Events
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventsView : BaseContentPage<ViewModels.Events.EventsPageViewModel>
    {
        public EventsView()
        {
            // Builds the XAML-defined controls, which stay unset until this call runs.
            InitializeComponent();
        }
    }
}
