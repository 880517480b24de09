/*
 * Calendar boundary helpers. Week bounds follow the current locale's first day of week, and each
 * End method returns one second before the next period starts.
 */
using System;
using Snap.Core.Locale;

namespace Snap.Core.Common
{
    public static class DateTimeExtensions
    {
        public static DateTime BeginningOfWeek(this DateTime dateTime)
        {
            var firstDayOfWeek = Localizer.Instance.CurrentLocale.DateTimeFormat.FirstDayOfWeek;

            // DayOfWeek counts Sunday as 0, so this steps back to the Sunday of the same week with
            // the time of day dropped.
            DateTime beginningOfWeek = dateTime.Date.AddDays(-(int) dateTime.DayOfWeek);

            // Example: a Sunday input with Monday as first day goes back 0 days, then forward 1 to
            // the next Monday, which the check below pulls back seven days.
            beginningOfWeek = beginningOfWeek.AddDays((int) firstDayOfWeek);

            // If that lands after the input date, the week began seven days earlier.
            if (beginningOfWeek > dateTime.Date)
                beginningOfWeek = beginningOfWeek.AddDays(-7);

            return beginningOfWeek;
        }

        public static DateTime EndOfWeek(this DateTime dateTime)
        {
            DateTime beginningOfWeek = BeginningOfWeek(dateTime);
            DateTime endOfWeek = beginningOfWeek.AddDays(7);
            return endOfWeek.AddSeconds(-1);
        }

        public static DateTime BeginningOfMonth(this DateTime dateTime)
        {
            // Always Local kind, whatever the input's Kind.
            return new DateTime(dateTime.Year, dateTime.Month, 1, 0, 0, 0, DateTimeKind.Local);
        }

        public static DateTime EndOfMonth(this DateTime dateTime)
        {
            DateTime beginningOfMonth = BeginningOfMonth(dateTime);
            DateTime endOfMonth = beginningOfMonth.AddMonths(1);
            return endOfMonth.AddSeconds(-1);
        }

        public static DateTime EndOfDay(this DateTime dateTime)
        {
            return dateTime.Date.AddDays(1).AddSeconds(-1);
        }

        /// <summary>
        /// Combine a date and a time from 2 DateTime instances into one value
        /// </summary>
        public static DateTime FromLocalDateAndTime(DateTime date, TimeSpan time)
        {
            // Only seconds precision is kept: milliseconds and any days part of the TimeSpan are
            // ignored, and the local result is converted to UTC.
            return new DateTime(date.Year, date.Month, date.Day, time.Hours, time.Minutes, time.Seconds,
                DateTimeKind.Local).ToUniversalTime();
        }
    }
}
