// Stands in for Xamarin.Essentials.ContactPhone.
namespace Xamarin.Essentials
{
    public class ContactPhone
    {
        public ContactPhone(string phoneNumber)
        {
            PhoneNumber = phoneNumber;
        }

        public string PhoneNumber { get; set; }
    }
}
