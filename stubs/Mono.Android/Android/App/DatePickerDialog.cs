// Stands in for Android.App.DatePickerDialog (Mono.Android): shown like an AlertDialog (kept in ActivityLauncher.Dialogs
// and printed with the date it opens on); a run picks a date with DatePicker.UpdateDate and taps the positive button to
// set it, or the negative one to cancel.
using System;
using Android.Content;
using Android.Widget;

namespace Android.App
{
    public class DatePickerDialog : AlertDialog
    {
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth)
            : base(context, new DateTime(year, monthOfYear + 1, dayOfMonth).ToString("yyyy-MM-dd"))
        {
            DatePicker = new DatePicker(context);
            DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
            SetButton((int)DialogButtonType.Positive, "OK", (s, e) =>
                callBack?.Invoke(this, new DateSetEventArgs(DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth)));
            SetButton((int)DialogButtonType.Negative, "Cancel", (s, e) => Cancel());
        }

        public DatePicker DatePicker { get; }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth)
            {
                Year = year;
                MonthOfYear = monthOfYear;
                DayOfMonth = dayOfMonth;
            }

            public int Year { get; }

            /// <summary>0 for January, as on Android.</summary>
            public int MonthOfYear { get; }

            public int DayOfMonth { get; }

            public DateTime Date => new DateTime(Year, MonthOfYear + 1, DayOfMonth);
        }
    }
}
