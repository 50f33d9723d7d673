using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using Ash_Lang2.Interop;

namespace MusicStudio.Classes.Converters
{
    /// <summary>
    /// Converts bytes to a human readable string
    /// </summary>
    [ValueConversion(typeof(long), typeof(string))]
    public class BytesToSizeStringConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Converts bytes to a human readable string
        /// </summary>
        /// <param name="value">The bytes as a long.</param>
        /// <param name="targetType">The data type of the binding source property, which is always a string.</param>
        /// <param name="parameter">The format string to be formatted using the value.</param>
        /// <param name="culture">The culture of the converter.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            long lValue = (long)value;

            string tmp = parameter as string;

            // With no parameter the result is just the size. A parameter lacking the placeholder
            // gets the size appended at its end.
            if (tmp == null || tmp.Length < 1) tmp = "%SIZE%";
            else if (!tmp.Contains("%SIZE%")) tmp += "%SIZE%";

            // Every occurrence of the placeholder is replaced, not only the first.
            tmp = tmp.Replace("%SIZE%", bytesToString(lValue));

            return tmp;
        }

        /// <summary>
        /// Not implemented, as it never will
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Does the actual conversion
        /// </summary>
        /// <param name="bytes">The bytes as a long.</param>
        /// <returns>A string with the whole number of units and the unit.</returns>
        public static string bytesToString(long bytes)
        {
            // Each step uses integer division, so fractions are dropped. For example, 1536 bytes
            // gives "1 KB", and exactly 1024 stays "1024 B" because the test is strictly greater.
            string res = "B";

            long tmp = bytes;

            // Negative sizes show as a placeholder dash string instead of a number.
            if (tmp < 0) return "---";
            if (tmp > 1024) { tmp /= 1024; res = "KB"; }
            if (tmp > 1024) { tmp /= 1024; res = "MB"; }
            // GB is the largest unit, so very large values keep growing in GB.
            if (tmp > 1024) { tmp /= 1024; res = "GB"; }

            string num = tmp.ToString();

            return num + " " + res;
        }
    }
}
