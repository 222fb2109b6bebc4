using System;
using System.Globalization;
using System.Linq;

namespace Utils
{
    /// <summary>
    /// Extension methods used across the app. AreEqualStrings and FormatPhone are Helper's, which
    /// serve both as extensions and as Helper.X calls.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// The server writes times in UTC; this gives the same moment in the device's time zone.
        /// DateTime.MinValue, a missing date, stays as it is.
        /// </summary>
        public static DateTime ToServerAdjusted(this DateTime serverTime)
        {
            if (serverTime == DateTime.MinValue || serverTime == DateTime.MaxValue)
            {
                return serverTime;
            }
            return DateTime.SpecifyKind(serverTime, DateTimeKind.Utc).ToLocalTime();
        }

        /// <summary>
        /// The middle value; for an even count the mean of the two middle ones. 0 when empty.
        /// </summary>
        public static float GetMedian(this float[] values)
        {
            if (values == null || values.Length == 0)
            {
                return 0f;
            }
            var sorted = values.OrderBy(v => v).ToArray();
            var middle = sorted.Length / 2;
            return sorted.Length % 2 == 1 ? sorted[middle] : (sorted[middle - 1] + sorted[middle]) / 2f;
        }

        /// <summary>
        /// "solar panel offer" gives "Solar panel offer"; the rest is left as it is.
        /// </summary>
        public static string ToUpperFirst(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return char.ToUpper(text[0], CultureInfo.InvariantCulture) + text.Substring(1);
        }
    }
}
