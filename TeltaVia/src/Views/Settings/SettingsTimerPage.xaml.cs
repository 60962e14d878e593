/*
 * Declares a Xamarin.Forms page typed to SettingsTimerViewModel through BaseContentPage, with its
 * XAML compiled at build time.
 */
using TeltaVia.ViewModels.Settings;
using TeltaVia.Views.Common;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsTimerPage : BaseContentPage<SettingsTimerViewModel>
    {
        public SettingsTimerPage() 
        { 
            // Builds the controls declared in the XAML, so they exist only after this call.
            InitializeComponent();
        }
    }
}
