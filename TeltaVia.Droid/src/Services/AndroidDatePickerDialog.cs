/*
 * Wraps the callback-based Android date picker in a task. The dialog is built and shown on the
 * main thread, and the task completes when the user sets a date or cancels.
 */
using System;
using System.Threading.Tasks;
using Plugin.CurrentActivity;
using TeltaVia.Views;
using Xamarin.Essentials;

namespace TeltaVia.Droid.Services
{
    /// <summary>
    /// Asks for a date with Android's date picker over the current activity; null when the user cancels.
    /// </summary>
    public class AndroidDatePickerDialog : IDatePickerDialog
    {
        private readonly ICurrentActivity _currentActivity;

        public AndroidDatePickerDialog(ICurrentActivity currentActivity)
        {
            _currentActivity = currentActivity;
        }

        public Task<DateTime?> SelectDateAsync(DateTime? selectedDate = null, DateTime? minDate = null)
        {
            var completion = new TaskCompletionSource<DateTime?>();

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // With no selected date it opens on today; for 15 March the picker gets month 2.
                var date = selectedDate ?? DateTime.Today;
                // Android counts months from 0.
                var dialog = new Android.App.DatePickerDialog(_currentActivity.Activity,
                    (s, e) => completion.TrySetResult(e.Date), date.Year, date.Month - 1, date.Day);

                // The picker wants milliseconds since the Unix epoch; .Date moves the minimum to
                // midnight, so the whole minimum day stays selectable.
                if (minDate.HasValue)
                    dialog.DatePicker.MinDate = new DateTimeOffset(minDate.Value.Date).ToUnixTimeMilliseconds();

                // TrySetResult lets only the first outcome complete the task.
                dialog.CancelEvent += (s, e) => completion.TrySetResult(null);
                dialog.Show();
            });

            return completion.Task;
        }
    }
}
