/*
 * Code-behind for a popup page whose layout comes from its XAML, compiled at build time.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Tooltip
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TooltipControlPage : PopupPage
    {
        public TooltipControlPage()
        {
            InitializeComponent();
        }
    }
}
