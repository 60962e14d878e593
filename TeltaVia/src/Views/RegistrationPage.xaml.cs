/*
 * Code-behind for a registration page whose view model is read from BindingContext. Each confirm
 * or register button handler first calls the view model's Validate. On success it awaits the
 * matching async command. On failure it reads the errors for each relevant property through
 * GetErrors and shows the first message on that property's entry, or clears the entry when the
 * property has none. The login button and the back press both go through OnBackButtonPressed.
 */
using System;
using System.Linq;
using TeltaVia.ViewModels;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationPage
    {
        public RegistrationPage() => InitializeComponent();

        /// <summary>
        /// Casts on every access. If BindingContext holds another type this throws
        /// InvalidCastException, and if it is unset it yields null.
        /// </summary>
        public RegistrationPageViewModel ViewModel => (RegistrationPageViewModel)BindingContext;

        private async void OnConfirmRegistrationButtonClicked(object sender, EventArgs eventArgs)
        {
            try
            {
                if (ViewModel.Validate())
                    await ViewModel.ConfirmRegistrationCommand.ExecuteAsync();
                else
                {
                    // Only ConfirmationCode errors are shown here. If validation failed on other
                    // properties only, the list is empty and the entry is cleared.
                    var errors = ViewModel.GetErrors(nameof(ViewModel.ConfirmationCode)).Cast<string>().ToList();
                    if (errors.Any())
                        ConfirmationCodeEntry.SetError(errors.First());
                    else
                        ConfirmationCodeEntry.Clear();
                }
            }
            catch (Exception)
            {
            }
        }

        private async void OnRegisterButtonClicked(object sender, EventArgs eventArgs)
        {
            try
            {
                if (ViewModel.Validate())
                    await ViewModel.RegisterCommand.ExecuteAsync();
                else
                {
                    // The four fields are handled independently, so a field corrected since the
                    // last attempt is cleared while the others still show their first error.
                    var errorsFN = ViewModel.GetErrors(nameof(ViewModel.FullName)).Cast<string>().ToList();
                    if (errorsFN.Any())
                        FullNameEntry.SetError(errorsFN.First());
                    else
                        FullNameEntry.Clear();

                    var errorsPN = ViewModel.GetErrors(nameof(ViewModel.PhoneNumber)).Cast<string>().ToList();
                    if (errorsPN.Any())
                        PhoneNumberEntry.SetError(errorsPN.First());
                    else
                        PhoneNumberEntry.Clear();

                    var errorsP = ViewModel.GetErrors(nameof(ViewModel.Password)).Cast<string>().ToList();
                    if (errorsP.Any())
                        PasswordEntry.SetError(errorsP.First());
                    else
                        PasswordEntry.Clear();

                    var errorsPC = ViewModel.GetErrors(nameof(ViewModel.PasswordConfirmation)).Cast<string>().ToList();
                    if (errorsPC.Any())
                        PasswordConfirmationEntry.SetError(errorsPC.First());
                    else
                        PasswordConfirmationEntry.Clear();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Delegates to the back-press override so both paths run LoginCommand the same way.
        /// </summary>
        private void OnLoginButtonClicked(object sender, EventArgs eventArgs) => OnBackButtonPressed();

        protected override bool OnBackButtonPressed()
        {
            ViewModel.LoginCommand.Execute(null);

            // The base result, not the command, decides whether the back press counts as handled.
            return base.OnBackButtonPressed();
        }
    }
}
