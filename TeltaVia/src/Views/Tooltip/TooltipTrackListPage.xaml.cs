/*
 * Popup page from the Rg.Plugins.Popup library, with its layout loaded from XAML compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Tooltip
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TooltipTrackListPage : Rg.Plugins.Popup.Pages.PopupPage
	{
		public TooltipTrackListPage()
		{
			// Creates the controls declared in the XAML; they exist only after this call.
			InitializeComponent();
		}
	}
}
