using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SYVOLIA.CmostPlus.Basics
{
    public static class DateTimeExtensionMethods
    {
        /// <summary>
        /// ISO 8601 text to the second; forDisplay puts a space instead of the 'T' between date
        /// and time.
        /// </summary>
        public static string CmostToIsoFormat(this DateTime dateTime, bool forDisplay = false)
        {
            return dateTime.ToString(forDisplay ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// YYYYMMDD plus the elapsed fraction of the day, e.g. 2024-01-15 06:00 gives 20240115.25.
        /// </summary>
        public static double CmostToDoubleDateTime(this DateTime dateTime)
        {
            return dateTime.Year * 10000 + dateTime.Month * 100 + dateTime.Day + dateTime.TimeOfDay.TotalDays;
        }
    }

    public static class CmostMiscExtensionMethods
    {
        /// <summary>
        /// Zero-padded to at least the given number of digits, e.g. 7 with 3 gives "007".
        /// </summary>
        public static string CmostToDx(this int value, int numDigits)
        {
            return value.ToString("D" + numDigits, CultureInfo.InvariantCulture);
        }

        public static string ShowEvenNullEmpty(this string value)
        {
            return value == null ? "<null>" : value.Length == 0 ? "<empty>" : value;
        }

        public static bool CmostContainsObjectWithGuid(this IEnumerable<CmostRootObject> cmostObjects, Guid guid)
        {
            return cmostObjects.Any(cmostObject => cmostObject.Guid == guid);
        }
    }
}
