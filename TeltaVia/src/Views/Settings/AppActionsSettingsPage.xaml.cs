/*
 * Code-behind for a Xamarin.Forms settings page with compiled XAML, built on a base page typed by
 * its view model.
 */
using Xamarin.Forms.Xaml;
using TeltaVia.ViewModels.Settings;
using TeltaVia.Views.Common;

namespace TeltaVia.Views.Settings {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppActionsSettingsPage : BaseContentPage<AppActionsSettingsPageViewModel> {
        public AppActionsSettingsPage() {
            // Builds the controls declared in the page's XAML markup.
            InitializeComponent();
        }
	}
}
