/*
 * Lets the user pick a contact and returns its phone numbers. The result is null when picking is
 * cancelled, when no contact or numbers come back, or on any other error, whose message is shown
 * as a toast.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TeltaVia.Services.UserInteraction;
using Xamarin.Essentials;

namespace TeltaVia.Services.ContactPicker
{
    public class Contact : IContact
    {
        public Contact(IToastPresenter toastPresenter)
        {
            _toastPresenter = toastPresenter;
        }
        private readonly IToastPresenter _toastPresenter;

        public async Task<List<string>> PickContactPhoneNumbersAsync()
        {
            try
            {
                var contact = await Xamarin.Essentials.Contacts.PickContactAsync();
                // A null contact or null phone list yields null through the null-conditional
                // chain, not an empty list.
                return contact?.Phones?.Select(number => number.PhoneNumber).ToList();
            }
            catch (TaskCanceledException)
            {
                //Do nothing
            }
            catch (System.Exception ex)
            {
                // Cancellation was caught above without a toast; only other errors reach here, and
                // both paths return null.
                _toastPresenter.ShowToast(ex.Message);
            }
            return null;
        }
    }
}
