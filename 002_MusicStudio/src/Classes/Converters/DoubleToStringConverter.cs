using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace MusicStudio.Classes.Converters
{
    /// <summary>
    /// Converts a double value to its string representation.
    /// </summary>
    public class DoubleToStringConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Converts double to string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double val = (double)value;
            // Formats with the current thread culture, not the binding culture parameter.
            return String.Format("{0}", val);
        }

        /// <summary>
        /// Parses the string value back to a double.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double val;

            // Unparsable text yields 0 instead of an error, and the parse uses the thread culture.
            double.TryParse(value.ToString(), out val);

            return val;
        }
    }
}
