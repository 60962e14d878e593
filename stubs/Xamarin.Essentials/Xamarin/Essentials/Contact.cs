// Stands in for Xamarin.Essentials.Contact.
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public class Contact
    {
        /// <summary>
        /// Only phones; Xamarin.Essentials contacts also carry names and emails.
        /// </summary>
        public List<ContactPhone> Phones { get; set; } = new List<ContactPhone>();
    }
}
