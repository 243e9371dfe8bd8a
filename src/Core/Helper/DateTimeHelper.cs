/*
 * Extension helpers that replace or drop a DateTime's time of day while keeping its date and Kind.
 */
namespace Core.Helper
{
    public static class DateTimeHelper
    {
        public static DateTime ChangeTime(this DateTime dateTime, int hours, int minutes, int seconds, int milliseconds = 0)
        {
            // Rebuilds the value from its date parts, keeping Kind; ChangeTime(d, 23, 59, 59)
            // gives the last second of that day, and hours above 23 throw
            // ArgumentOutOfRangeException.
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, hours, minutes, seconds, milliseconds, dateTime.Kind);
        }

        public static DateTime? ChangeTime(this DateTime? dateTime, int hours, int minutes, int seconds, int milliseconds = 0)
        {
            return dateTime.HasValue ? ChangeTime(dateTime.Value, hours, minutes, seconds, milliseconds) : null;
        }

        public static DateTime? ResetTime(DateTime? dateTime)
        {
            // Null stays null; otherwise the result is midnight of the same day.
            return dateTime?.Date;
        }
    }
}
