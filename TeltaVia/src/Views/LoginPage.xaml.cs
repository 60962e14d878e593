/*
 * Builds the login page layout in code, prefills the username field with the phone prefix when it
 * is focused while empty, and runs the app's close action when Back is pressed.
 */
using Autofac;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TeltaVia.Views.Common;
using TeltaVia.ViewModels;
using TeltaVia.Services.Lifecycle;
using TeltaVia.Services.Storage;

namespace TeltaVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginPage : BaseContentPage<LoginPageViewModel>
	{
		public const string PhoneNumberPrefix = "+7";

		public LoginPage()
		{
			InitializeComponent();
		}

		// The layout is built in code by CreateContent (LoginPage.Layout.xaml.cs), which fills
		// UsernameEntry.
		private BorderlessEntry UsernameEntry;

		private void InitializeComponent()
		{
			Content = CreateContent();
			UsernameEntry.Focused += OnUsernameEntryFocused;
		}

		protected override bool OnBackButtonPressed()
		{
			IoC.Container.Resolve<ICloseApp>().Execute();

			// Returning false keeps the default Back handling after the close action.
			return false;
		}

		private void OnUsernameEntryFocused(object sender, FocusEventArgs e)
		{
			// An empty field gets the prefix, so text already typed survives refocusing.
			if (string.IsNullOrEmpty(UsernameEntry.Text))
				UsernameEntry.Text = PhoneNumberPrefix;
		}
	}
}
