// Stands in for Android.Widget.DatePicker (Mono.Android): the date shown, kept on or after MinDate.
using System;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public class DatePicker : View
    {
        private long _minDate = new DateTimeOffset(1900, 1, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
        private DateTime _date = DateTime.Today;

        public DatePicker(Context context) : base(context)
        {
        }

        public int Year => _date.Year;

        /// <summary>0 for January, as on Android.</summary>
        public int Month => _date.Month - 1;

        public int DayOfMonth => _date.Day;

        /// <summary>Milliseconds since 1970-01-01 UTC; an earlier date shown moves up to its day.</summary>
        public long MinDate
        {
            get => _minDate;
            set
            {
                _minDate = value;
                SetDate(_date);
            }
        }

        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            SetDate(new DateTime(year, month + 1, dayOfMonth));
        }

        private void SetDate(DateTime date)
        {
            var minDay = DateTimeOffset.FromUnixTimeMilliseconds(_minDate).LocalDateTime.Date;
            _date = date < minDay ? minDay : date;
        }
    }
}
