/*
 * Reads the service's booleans and dates, and writes its dates, with the invariant culture, so
 * results don't depend on the machine's regional settings.
 */
using System;
using System.Globalization;

namespace Library
{
    /// <summary>
    /// Conversions of the service's values, independent of the culture.
    /// </summary>
    public class MyConvert
    {
        public static bool ToBoolean(string value)
        {
            return bool.Parse(value);
        }

        public static DateTime ToDateTime(string value)
        {
            return DateTime.Parse(value, CultureInfo.InvariantCulture);
        }

        public static string ToString(DateTime value)
        {
            // The s pattern writes yyyy-MM-ddTHH:mm:ss, which ToDateTime parses back, without
            // fractions of a second.
            return value.ToString("s", CultureInfo.InvariantCulture);
        }
    }
}
