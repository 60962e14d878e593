// Stands in for Xamarin.Essentials.Contacts (Android build): the picker gives the contact a run queued with
// StandIn.Answer("Contacts.PickContactAsync", contact); none queued: the user cancels (null).
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Contacts
    {
        public static Task<Contact> PickContactAsync()
        {
            StandIn.Record("Contacts.PickContactAsync", null);
            return Task.FromResult(StandIn.NextAnswer<Contact>("Contacts.PickContactAsync", null));
        }
    }
}
