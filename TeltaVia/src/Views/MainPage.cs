using TeltaVia.ViewModels;
using Xamarin.Forms;

namespace TeltaVia.Views
{
    /// <summary>
    /// The application's root: the menu as Flyout and the navigation stack of the home tabs as
    /// Detail (App sets both). The menu is closed when one of its items starts navigating.
    /// </summary>
    public class MainPage : FlyoutPage
    {
        public MainPage()
        {
            MessagingCenter.Instance.Subscribe<MainMenuViewModel>(this, "HideMainMenuMessage", sender => IsPresented = false);
        }
    }
}
