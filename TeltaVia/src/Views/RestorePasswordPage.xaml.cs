/*
 * A popup page with two actions: one validates the phone number and password fields and runs the
 * restore command, the other validates the confirmation code and runs the confirm command. Each
 * handler asks the view model to validate first; on failure it puts the first error of each
 * relevant property on its entry, or clears the entry. Cancelling runs the view model's cancel
 * command before the popup's default back handling.
 */
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using TeltaVia.ViewModels;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RestorePasswordPage : PopupPage
    {
        public RestorePasswordPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// BindingContext is cast on every access, so it must be a RestorePasswordPageViewModel
        /// before any handler runs; another type throws InvalidCastException.
        /// </summary>
        public RestorePasswordPageViewModel ViewModel => (RestorePasswordPageViewModel)BindingContext;

        /// <summary>
        /// Any exception from validation or the command is caught and dropped, so nothing
        /// propagates from this async void handler.
        /// </summary>
        private async void OnConfirmRestoreButtonClicked(object sender, EventArgs eventArgs)
        {
            try
            {
                if (ViewModel.Validate())
                {
                    await ViewModel.ConfirmRestoreCommand.ExecuteAsync();
                }
                else
                {
                    // Only ConfirmationCode errors are shown here, though Validate is the same
                    // call the restore button uses.
                    List<string> confirmationCodeErrors = ViewModel.GetErrors(nameof(ViewModel.ConfirmationCode)).Cast<string>().ToList();
                    if (confirmationCodeErrors.Any())
                    {
                        ConfirmationCodeEntry.SetError(confirmationCodeErrors.First());
                    }
                    else
                    {
                        ConfirmationCodeEntry.Clear();
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private async void OnRestoreButtonClicked(object sender, EventArgs eventArgs)
        {
            try
            {
                if (ViewModel.Validate())
                {
                    await ViewModel.RestoreCommand.ExecuteAsync();
                }
                else
                {
                    // Each field is handled on its own: its first error is shown, or the entry is
                    // cleared so an error from an earlier attempt does not linger.
                    List<string> phoneNumberErrors = ViewModel.GetErrors(nameof(ViewModel.PhoneNumber)).Cast<string>().ToList();
                    if (phoneNumberErrors.Any())
                    {
                        PhoneNumberEntry.SetError(phoneNumberErrors.First());
                    }
                    else
                    {
                        PhoneNumberEntry.Clear();
                    }

                    List<string> newPasswordErrors = ViewModel.GetErrors(nameof(ViewModel.NewPassword)).Cast<string>().ToList();
                    if (newPasswordErrors.Any())
                    {
                        NewPasswordEntry.SetError(newPasswordErrors.First());
                    }
                    else
                    {
                        NewPasswordEntry.Clear();
                    }

                    List<string> confirmPasswordErrors = ViewModel.GetErrors(nameof(ViewModel.ConfirmPassword)).Cast<string>().ToList();
                    if (confirmPasswordErrors.Any())
                    {
                        ConfirmPasswordEntry.SetError(confirmPasswordErrors.First());
                    }
                    else
                    {
                        ConfirmPasswordEntry.Clear();
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void CancelButtonClicked(object sender, EventArgs eventArgs)
        {
            // Routing through the back-press override makes the button and the back key run the
            // cancel command the same way.
            OnBackButtonPressed();
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.CancelCommand.Execute(null);
            return base.OnBackButtonPressed();
        }
    }
}
