using System;
using System.Threading.Tasks;
using TeltaVia.ViewModels;


namespace TeltaVia.Views
{
    /// <summary>
    /// The DatePicker Dialog
    /// </summary>
    public interface IDatePickerDialog
    {
        /// <summary>
        /// Selects the date asynchronous.
        /// </summary>
        /// <param name="selectedDate">The selected date.</param>
        /// <param name="minDate">The minimum date.</param>
        /// <returns>The task hosting the operation</returns>
        Task<DateTime?> SelectDateAsync(DateTime? selectedDate = null, DateTime? minDate = null);
    }
}
