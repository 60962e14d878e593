/*
 * Code-behind for a XAML page whose generic base is given SimCardNewOrderPageViewModel; its
 * constructor only loads the markup.
 */
using TeltaVia.ViewModels.SimCard;
using TeltaVia.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.SimCard
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SimCardNewOrderPage : BaseContentPage<SimCardNewOrderPageViewModel>
	{
		public SimCardNewOrderPage ()
		{
			// Builds the controls declared in the page's XAML, which the XamlCompilation attribute
			// compiles ahead of time.
			InitializeComponent ();
		}
	}
}
