/*
 * Popup page that exposes its XAML buttons to callers and, when it turns visible with a view model
 * in both beacon states, gives the object picker focus.
 */
using TeltaVia.ViewModels;
using Rg.Plugins.Popup.Pages;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ObservableObjectNewPage : PopupPage
	{
		public ObservableObjectNewPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// These getters let code outside the page attach handlers to the XAML-named buttons.
		/// </summary>
		public Button OkButton { get { return okButton; } }
		public Button CancelButton { get { return cancelButton; } }
		public Button ContactsButton { get { return contactsButton; } }

		/// <summary>
		/// A null BindingContext yields null, which the handler checks for.
		/// </summary>
		private ObservableObjectNewPageViewModel ViewModel { get { return (ObservableObjectNewPageViewModel)BindingContext; } }

		private void SelectObjectPicker_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Reads this page's IsVisible, not the sender's.
			if (e.PropertyName != nameof(IsVisible) || !IsVisible) return;
			if (ViewModel is null) return;

			if (ViewModel.IsBeacon && ViewModel.IsBeaconOfObservableObject)
			{
				SelectObjectPicker?.Focus();
			}
		}
	}
}
