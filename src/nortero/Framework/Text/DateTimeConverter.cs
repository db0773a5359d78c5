using System;
using System.Globalization;

namespace nortero.Framework.Text
{
    /// <summary>
    /// DateTime helper
    /// </summary>
    public class DateTimeConverter
    {
        /// <summary>
        /// Parses a date string in one of the supported formats, chosen by the length of the string
        /// </summary>
        /// <param name="dateStr"></param>
        /// <returns></returns>
        public static DateTime FromString(string dateStr, bool utc)
        {
            // Stays DateTime.MinValue when no format matches, because TryParseExact writes
            // MinValue on failure and the result is returned either way.
            DateTime result = DateTime.MinValue;
            DateTimeStyles style = GetUtcStyle(utc);

            // The format is chosen by string length alone: 14 characters picks "yyyyMMddHHmmss", 8
            // picks "yyyyMMdd", 15 picks "yyyyMMdd HHmmss", 19 picks "yyyy-MM-dd HH:mm:ss".
            string[] formats = { "yyyyMMddHHmmss", "yyyyMMdd", "yyyyMMdd HHmmss", "yyyyMMddHHmmss", "yyyy-MM-dd HH:mm:ss" };
            string format = formats[0];
            // When several formats share a length, the last one in the list wins. Any other length
            // falls back to the first format.
            foreach (var f in formats)
                if (f.Length == dateStr.Length) format = f;

            DateTime.TryParseExact(dateStr, format, CultureInfo.InvariantCulture,
                            style, out result);

            return result;
        }

        /// <summary>
        /// Converts UTC DateTime to local timezone and formats to string
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static string ToString(DateTime dateTime, bool utc)
        {
            // With utc false, the value is treated as UTC and shifted to local time before
            // formatting.
            if (!utc) dateTime = dateTime.ToLocalTime();
            return dateTime.ToString("dd.MM.yyyy HH:mm:ss");
        }

        /// <summary>
        /// Converts UTC DateTime to local timezone and formats to date string
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static string ToDateString(DateTime dateTime, bool utc)
        {
            if (!utc) dateTime = dateTime.ToLocalTime();
            return dateTime.ToString("dd.MM.yyyy");
        }

        /// <summary>
        /// Formats a DateTime as database string
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static string ToDBString(DateTime dateTime)
        {
            // Writes the 15-character form, which FromString picks up again by its length.
            return dateTime.ToString("yyyyMMdd HHmmss");
        }

        /// <summary>
        /// Parses a database string as UTC
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static DateTime FromDBString(string dateStr)
        {
            return FromString(dateStr, true);
        }

        public static DateTime NowUTC
        {
            // Returns the current time in UTC.
            get { return DateTime.UtcNow; }
        }

        private static DateTimeStyles GetUtcStyle(bool utc)
        {

            // AdjustToUniversal with no zone in the string gives a Kind of Unspecified with the
            // digits unchanged.
            if (utc)
                return DateTimeStyles.AdjustToUniversal;
            else
                return DateTimeStyles.AssumeLocal;
        }
    }
}
