/*
 * Carries a From/To date interval together with a MaxDaysRange integer.
 */
using System;

namespace TeltaVia.Models
{
    public class DateRange
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }

        public int MaxDaysRange { get; set; }
    }
}
