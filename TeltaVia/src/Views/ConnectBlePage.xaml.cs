/*
 * Code-behind for a popup page whose XAML layout is compiled at build time.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectBlePage : PopupPage
    {
        public ConnectBlePage()
        {
            // Builds the XAML-defined controls, which stay unset until this returns.
            InitializeComponent();
        }
    }
}
