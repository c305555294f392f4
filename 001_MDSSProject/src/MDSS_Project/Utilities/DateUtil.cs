/*
 * Every timestamp helper goes through Format, which reads Unix seconds, shifts them to the
 * device's local time zone and formats with the invariant culture, so day and month names stay in
 * English. The two date-string helpers parse an exact yyyy-MM-dd string and do no zone shift.
 * StringUtil upper-cases only the first character.
 */
using System;
using System.Globalization;

namespace MDSS_Project
{
    /// <summary>
    /// Formats unix timestamps (seconds) and yyyy-MM-dd dates in local time.
    /// </summary>
    public static class DateUtil
    {
        private static string Format(long timestamp, string format)
        {
            // The input must be in seconds. A millisecond value is usually beyond
            // FromUnixTimeSeconds' range and throws ArgumentOutOfRangeException. In "h:mm tt", a
            // local hour of 14 prints "2:00 PM".
            return DateTimeOffset.FromUnixTimeSeconds(timestamp).ToLocalTime().ToString(format, CultureInfo.InvariantCulture);
        }

        public static string TimestampToLongFormatString(long timestamp) => Format(timestamp, "ddd MMM d, h:mm tt");

        public static string TimestampToTableHeaderString(long timestamp) => Format(timestamp, "ddd M/d h:mm tt");

        public static string TimestampToMaintenanceString(long timestamp) => Format(timestamp, "M/d h:mm tt");

        public static string TimestampToDateOnly(long timestamp) => Format(timestamp, "MMM d, yyyy");

        public static string TimestampToTimeOnly(long timestamp) => Format(timestamp, "h:mm tt");

        public static string GetQuickDayHourString(long timestamp) => Format(timestamp, "ddd h tt");

        /// <summary>
        /// Any other shape, such as a date with a time part, makes ParseExact throw
        /// FormatException.
        /// </summary>
        public static string GetMMMd(string date) => DateTime.ParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture).ToString("MMM d", CultureInfo.InvariantCulture);

        public static string GetDayOfWeekForYYYY_MM_DDString(string date) => DateTime.ParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture).ToString("dddd", CultureInfo.InvariantCulture);
    }

    public static class StringUtil
    {
        public static string CapatilizeFirstLetter(string text)
        {
            // Null or empty text comes back unchanged. ToUpper follows the current culture, and
            // the rest of the text is left as it is.
            return string.IsNullOrEmpty(text) ? text : char.ToUpper(text[0]) + text.Substring(1);
        }
    }
}
