/*
 * Code-behind for a XAML-compiled settings page, bound to its view model type through the generic
 * base page.
 */
namespace TeltaVia.Views.Settings
{
    using TeltaVia.ViewModels.Settings;
    using TeltaVia.Views.Common;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ControlCommandSettingsPage : BaseContentPage<ControlCommandSettingsPageViewModel>
    {
        public ControlCommandSettingsPage()
        {
            // Builds the controls declared in the page's XAML, so named elements exist only after
            // this call.
            this.InitializeComponent();
        }
    }
}
