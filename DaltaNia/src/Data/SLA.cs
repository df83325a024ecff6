/*
 * Holds one calendar entry with a date, a name, a holiday flag and a pair of long interval bounds,
 * all set by the constructor.
 */
using System;

namespace DaltaNia.Data
{
    public class SLA
    {
        public int ID { get; set; }
        /// <summary>
        /// StartInterval and EndInterval are stored as given; this class does not check their order
        /// or interpret their units.
        /// </summary>
        public long StartInterval { get; set; }
        public long EndInterval { get; set; }
        public DateTime CalendarDate { get; set; }
        public string CalendarDateStr
        {
            get
            {
                return CalendarDate.ToShortDateString();
            }
        }
        public bool IsHoliday { get; set; }
        public string IsHolidayStr
        {
            get
            {
                // True gives the holiday label and false gives the day-off label, so every entry
                // is shown as one of two non-working kinds.
                if (IsHoliday)
                {
                    return "Праздничный день";
                }
                return "Выходной день";
            }
        }
        public string Name { get; set; }
        public SLA(int id, long startInterval, long endInterval, DateTime calendarDate, bool isHoliday, string name)
        {
            this.IsHoliday = isHoliday;
            this.Name = name;
            this.ID = id;
            this.StartInterval = startInterval;
            this.EndInterval = endInterval;
            this.CalendarDate = calendarDate;
        }
    }
}
