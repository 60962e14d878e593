/*
 * Page for widget settings that runs its view model's save command both when the page disappears
 * and when back is pressed.
 */
using TeltaVia.ViewModels.Settings;
using TeltaVia.Views.Common;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WidgetSettingsPage : BaseContentPage<WidgetSettingsGroupPageViewModel>
    {
        public WidgetSettingsGroupPageViewModel WidgetSettingsGroupPageViewModel
        {
            // Null unless the binding context is a WidgetSettingsGroupPageViewModel; both save
            // calls below need it set.
            get { return BindingContext as WidgetSettingsGroupPageViewModel; }
        }

        public WidgetSettingsPage()
        {
            InitializeComponent();
        }

        protected override void OnDisappearing()
        {
            WidgetSettingsGroupPageViewModel.SaveSettingsCommand.Execute(null);
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Saves before the base handler decides whether the back press leaves the page.
            WidgetSettingsGroupPageViewModel.SaveSettingsCommand.Execute(null);
            return base.OnBackButtonPressed();
        }
    }
}
