/*
 * Gives the compiled XAML page, typed by its state page view model, a constructor that builds its
 * markup.
 */
using TeltaVia.Models.DeviceStates;
using TeltaVia.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.State
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StateView : BaseContentPage<ViewModels.State.StatePageViewModel>
    {
        public StateView()
        {
            // Builds the page's XAML elements, so code using named controls must run after this
            // call.
            InitializeComponent();
        }
    }
}
