/*
 * Code-behind for a popup page; its content and layout come from its compiled XAML.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;

namespace TeltaVia.Views.Settings.Auth
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddControlPhonePage : PopupPage
	{
		public AddControlPhonePage ()
		{
			// Builds the page from its XAML, so it must run before any named control is used.
			InitializeComponent ();
		}
	}
}
