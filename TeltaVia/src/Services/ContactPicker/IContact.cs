using System.Collections.Generic;
using System.Threading.Tasks;

namespace TeltaVia.Services.ContactPicker
{
    /// <summary>
    /// Contract for picking a contact's phone numbers.
    /// </summary>
    public interface IContact
    {
        Task<List<string>> PickContactPhoneNumbersAsync();
    }
}
