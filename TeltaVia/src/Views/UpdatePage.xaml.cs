/*
 * Code-behind for a Rg.Plugins.Popup page whose layout comes from XAML compiled at build time.
 */
using Rg.Plugins.Popup.Pages;
using TeltaVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdatePage : PopupPage
    {
        public UpdatePage()
        {
            // Builds the XAML-declared controls, which do not exist before this call.
            InitializeComponent();
        }
    }
}
