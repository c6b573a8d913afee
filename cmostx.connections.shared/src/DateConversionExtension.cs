/*
 * Turns a number that encodes a date as YYYYMMDD, with a fractional day after the point, into a
 * DateTime.
 */
using System.Globalization;
using SYVOLIA.CmostPlus.Basics;

namespace cmostx.connections.shared;

public static class DateConversionExtension
{
    /// <summary>
    /// Parse a decimal/double date with structure YYYYMMDD.FractionalDays
    /// </summary>
    public static DateTime CmostParseDoubleDate(this double theDoubleDate) {
        // G16 with the invariant culture keeps up to 16 significant digits and uses '.' as the
        // separator, so the first eight characters are the date digits.
        var dateString = theDoubleDate.ToString("G16", CultureInfo.InvariantCulture);

        // Fewer than eight characters cannot hold YYYYMMDD, e.g. 1234567 is rejected.
        if (dateString.Length < 8) {
            throw new ArgumentException($"Argument {nameof(theDoubleDate)}={theDoubleDate} is not a valid double date (YYYYMMDD.FractionalDays)",
                nameof(theDoubleDate));
        }

        const NumberStyles numberStyle = NumberStyles.Integer;

        // YYYY
        var year = int.Parse(dateString.Substring(0, 4), numberStyle, CultureInfo.InvariantCulture.NumberFormat);

        // MM
        var month = int.Parse(dateString.Substring(4, 2), numberStyle, CultureInfo.InvariantCulture.NumberFormat);

        // DD
        var day = int.Parse(dateString.Substring(6, 2), numberStyle, CultureInfo.InvariantCulture.NumberFormat);

        // FractionalDays
        var fractionalDaysString = dateString.Substring(8);

        // The remainder keeps its leading point, e.g. ".25" parses to 0.25, which adds 6 hours. A
        // whole number leaves the remainder empty, so no time is added.
        var fractionalDays = 0d;
        if (fractionalDaysString != string.Empty) {
            fractionalDays = double.Parse(fractionalDaysString, CultureInfo.InvariantCulture.NumberFormat);
        }

        // Extract DateTime from YYYYMMDD
        var ymdTime = new DateTime(year, month, day);
        return ymdTime.AddDays(fractionalDays);
    }
}
