/*
 * Code-behind for a XAML page, compiled at build time, whose view model type is fixed by its
 * generic base page.
 */
using TeltaVia.ViewModels.Settings;

using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PushSettingsPage : Common.BaseContentPage<PushSettingsGroupPageViewModel>
    {
        public PushSettingsPage()
        {
            // Builds the controls declared in the XAML, so named elements are only usable after
            // this call.
            InitializeComponent();
        }
    }
}
