// Stand-in for the FluentDateTime package (not served here): the date helpers
// DocumentsManager.GetDateImportFilter calls, computing real dates.
using System;

namespace FluentDateTime
{
    public static class DateTimeExtensions
    {
        public static DateTime FirstDayOfMonth(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1, 0, 0, 0, date.Kind);
        }

        public static DateTime LastDayOfMonth(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month), 0, 0, 0, date.Kind);
        }

        public static DateTime PreviousMonth(this DateTime date)
        {
            return date.AddMonths(-1);
        }

        public static DateTime FirstDayOfYear(this DateTime date)
        {
            return new DateTime(date.Year, 1, 1, 0, 0, 0, date.Kind);
        }

        public static DateTime LastDayOfYear(this DateTime date)
        {
            return new DateTime(date.Year, 12, 31, 0, 0, 0, date.Kind);
        }

        public static DateTime PreviousYear(this DateTime date)
        {
            return date.AddYears(-1);
        }
    }
}
