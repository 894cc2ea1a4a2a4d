/*
 * Measures the gap between two moments in calendar units: whole years, then whole months, then
 * whole days, then the time left over. CompareDates counts forward from the earlier date and
 * always adds the full count to a fixed base, so end-of-month clamping does not build up from step
 * to step.
 */
using System;

namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    public struct DateTimeSpan
    {
        public int Years { get; }
        public int Months { get; }
        public int Days { get; }
        public int Hours { get; }
        public int Minutes { get; }
        public int Seconds { get; }
        public int Milliseconds { get; }

        public DateTimeSpan(int years, int months, int days, int hours, int minutes, int seconds,
            int milliseconds)
        {
            Years = years;
            Months = months;
            Days = days;
            Hours = hours;
            Minutes = minutes;
            Seconds = seconds;
            Milliseconds = milliseconds;
        }

        private enum Phase : int
        {
            Years,
            Months,
            Days,
            Done
        }

        /// <summary>
        /// Example: from 31 Jan 2020 to 15 Mar 2020 no whole year fits. One month reaches 29 Feb,
        /// two would reach 31 Mar, so months is 1 and current is 29 Feb. February has no 31st, so
        /// the day is not restored. Fifteen days then reach 15 Mar, which gives 0 years, 1 month,
        /// 15 days and no time.
        /// </summary>
        public static DateTimeSpan CompareDates(DateTime date1, DateTime date2)
        {
            // Swapping makes argument order irrelevant, so the parts are never negative.
            if (date2 < date1)
            {
                var sub = date1;
                date1 = date2;
                date2 = sub;
            }

            var current = date1;
            int years = 0;
            int months = 0;
            int days = 0;

            Phase phase = Phase.Years;
            var span = new DateTimeSpan();
            // The start day is kept so a day shortened by AddYears or AddMonths can be restored
            // later.
            int originalDay = current.Day;

            while (phase != Phase.Done)
            {
                switch (phase)
                {
                    case Phase.Years:
                        if (current.AddYears(years + 1) > date2)
                        {
                            phase = Phase.Months;
                            current = current.AddYears(years);
                        }
                        else
                        {
                            years++;
                        }
                        break;
                    case Phase.Months:
                        if (current.AddMonths(months + 1) > date2)
                        {
                            phase = Phase.Days;
                            current = current.AddMonths(months);
                            // If clamping shortened the day and this month has room for it, move
                            // back to the original day. For example, 29 Feb 2020 plus one year and
                            // one month gives 28 Mar 2021, which becomes 29 Mar 2021.
                            if (current.Day < originalDay
                                && originalDay <= DateTime.DaysInMonth(current.Year, current.Month))
                                current = current.AddDays(originalDay - current.Day);
                        }
                        else
                        {
                            months++;
                        }
                        break;
                    case Phase.Days:
                        if (current.AddDays(days + 1) > date2)
                        {
                            current = current.AddDays(days);
                            // The remainder is less than one day, so only its hours, minutes,
                            // seconds and milliseconds are kept.
                            var timespan = date2 - current;
                            span = new DateTimeSpan(years, months, days, timespan.Hours, timespan.Minutes,
                                timespan.Seconds,
                                timespan.Milliseconds);
                            phase = Phase.Done;
                        }
                        else
                        {
                            days++;
                        }
                        break;
                }
            }

            return span;
        }
    }
}
