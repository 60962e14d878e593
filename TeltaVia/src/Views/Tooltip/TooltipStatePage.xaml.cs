/*
 * Code-behind for an Rg.Plugins.Popup page whose content is defined in compiled XAML.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Tooltip
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TooltipStatePage : PopupPage
    {
        public TooltipStatePage()
        {
            InitializeComponent();
        }
    }
}
