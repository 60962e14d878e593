/*
 * Builds the popup's form in code, binding each control by property name so that section
 * visibility follows the view-model's flags.
 */
using Autofac;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using TeltaVia.ExtensionsMethods;
using TeltaVia.ViewModels;
using TeltaVia.Views.Templates;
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
        /// Child order in Content sets the top-to-bottom layout; the password and phone entries
        /// have no visibility binding.
        /// </summary>
        private void InitializeComponent()
        {
            var loadingIndicator = new ActivityIndicator();
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(ObservableObjectNewPageViewModel.IsLoading));
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(ObservableObjectNewPageViewModel.IsLoading));

            var titleLabel = new Label();
            titleLabel.SetBinding(Label.TextProperty, nameof(ObservableObjectNewPageViewModel.Title));

            var beaconSwitch = new Switch();
            beaconSwitch.SetBinding(Switch.IsToggledProperty, nameof(ObservableObjectNewPageViewModel.IsBeaconOfObservableObject));

            var newObjectLayout = new StackLayout
            {
                Children = { beaconSwitch }
            };
            newObjectLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(ObservableObjectNewPageViewModel.IsNew));

            SelectObjectPicker = new Picker
            {
                ItemDisplayBinding = new Binding("Value")
            };
            SelectObjectPicker.SetBinding(Picker.ItemsSourceProperty, nameof(ObservableObjectNewPageViewModel.ObservableObjectItemsList));
            SelectObjectPicker.SetBinding(Picker.SelectedItemProperty, nameof(ObservableObjectNewPageViewModel.ObservableObjectSelectedItem));

            NameEntry = new MaterialEntry();
            NameEntry.SetBinding(VisualElement.IsVisibleProperty, nameof(ObservableObjectNewPageViewModel.IsBeaconOfObservableObject));
            NameEntry.SetBinding(MaterialEntry.TextProperty, nameof(ObservableObjectNewPageViewModel.Name));

            LoginEntry = new MaterialEntry();
            LoginEntry.SetBinding(VisualElement.IsVisibleProperty, nameof(ObservableObjectNewPageViewModel.IsBeaconOfObservableObject));
            LoginEntry.SetBinding(MaterialEntry.TextProperty, nameof(ObservableObjectNewPageViewModel.Login));

            PasswordEntry = new MaterialEntry();
            PasswordEntry.SetBinding(MaterialEntry.TextProperty, nameof(ObservableObjectNewPageViewModel.Password));

            PhoneNumberEntry = new MaterialEntry();
            PhoneNumberEntry.SetBinding(MaterialEntry.TextProperty, nameof(ObservableObjectNewPageViewModel.PhoneNumber));

            var capchaImage = new Image();
            capchaImage.SetBinding(Image.SourceProperty, nameof(ObservableObjectNewPageViewModel.CapchaUri));

            CapchaEntry = new MaterialEntry();
            CapchaEntry.SetBinding(MaterialEntry.TextProperty, nameof(ObservableObjectNewPageViewModel.CapchaCode));

            var capchaLayout = new StackLayout
            {
                Children = { capchaImage, CapchaEntry }
            };
            capchaLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(ObservableObjectNewPageViewModel.IsCapchaRequired));

            SmsCodeEntry = new MaterialEntry();
            SmsCodeEntry.SetBinding(VisualElement.IsVisibleProperty, nameof(ObservableObjectNewPageViewModel.IsCodeRequired));
            SmsCodeEntry.SetBinding(MaterialEntry.TextProperty, nameof(ObservableObjectNewPageViewModel.SMSCode));

            contactsButton = new Button { Text = "Contacts" };
            contactsButton.SetBinding(Button.CommandProperty, nameof(ObservableObjectNewPageViewModel.SelectFromContactsCommand));

            cancelButton = new Button { Text = "Cancel" };
            cancelButton.SetBinding(Button.CommandProperty, nameof(ObservableObjectNewPageViewModel.CancelCommand));

            okButton = new Button { Text = "OK" };
            okButton.SetBinding(Button.CommandProperty, nameof(ObservableObjectNewPageViewModel.OkCommand));

            var buttonsLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { cancelButton, okButton }
            };

            this.SetBinding(IsBusyProperty, nameof(ObservableObjectNewPageViewModel.IsLoading));

            Content = new StackLayout
            {
                Children =
                {
                    loadingIndicator,
                    titleLabel,
                    newObjectLayout,
                    SelectObjectPicker,
                    NameEntry,
                    LoginEntry,
                    PasswordEntry,
                    PhoneNumberEntry,
                    capchaLayout,
                    SmsCodeEntry,
                    contactsButton,
                    buttonsLayout
                }
            };
        }
    }
}
