/*
 * Page code-behind that loads its XAML layout, then hides the navigation bar.
 */
using TeltaVia.ViewModels.State;
using Xamarin.Forms;

namespace TeltaVia.Views.State
{
	public partial class HandleUserActionPage 
	{
		public HandleUserActionPage ()
		{
			InitializeComponent ();

            NavigationPage.SetHasNavigationBar(this, false);
        }
	}
}
