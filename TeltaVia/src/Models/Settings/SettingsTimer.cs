using System;
using System.Collections.Generic;
using System.Linq;

namespace TeltaVia.Models.Settings
{
    /// <summary>
    /// An autostart or heater timer: time of day, period and, for one-time and weekly timers, the
    /// day (0 = Monday). Id tells the rows of the edited list apart; the Mark flags tell the page a
    /// timer is new or to be deleted.
    /// </summary>
    public class SettingsTimer
    {
        public Guid Id { get; set; }
        public int DayOfWeek { get; set; }
        public int Hours { get; set; }
        public int Minutes { get; set; }
        public SettingsTimerPeriodType? Period { get; set; }
        public SettingsTimerType Type { get; set; }
        public bool MarkForCreation { get; set; }
        public bool MarkForDeletion { get; set; }

        public string TimeText => $"{Hours:00}:{Minutes:00}";

        public string PeriodText
        {
            get
            {
                var period = GetAllSettingsTimerPeriodList().FirstOrDefault(p => p.Type == Period)?.Name;
                if (Period == SettingsTimerPeriodType.EveryDay)
                {
                    return period;
                }

                var day = GetAllDayOfWeekList().FirstOrDefault(d => d.Number == DayOfWeek)?.Name;
                return string.Join(", ", new[] { period, day }.Where(s => s != null));
            }
        }

        public static List<SettingsTimerPeriod> GetAllSettingsTimerPeriodList()
        {
            return new List<SettingsTimerPeriod>
            {
                new SettingsTimerPeriod(SettingsTimerPeriodType.OneTime, "Однократно"),
                new SettingsTimerPeriod(SettingsTimerPeriodType.EveryDay, "Ежедневно"),
                new SettingsTimerPeriod(SettingsTimerPeriodType.EveryWeek, "Еженедельно")
            };
        }

        public static List<DayOfWeek> GetAllDayOfWeekList()
        {
            return new List<DayOfWeek>
            {
                new DayOfWeek(0, "Понедельник"),
                new DayOfWeek(1, "Вторник"),
                new DayOfWeek(2, "Среда"),
                new DayOfWeek(3, "Четверг"),
                new DayOfWeek(4, "Пятница"),
                new DayOfWeek(5, "Суббота"),
                new DayOfWeek(6, "Воскресенье")
            };
        }
    }
}
