using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace MusicStudio.Classes.Converters
{
    /// <summary>
    /// Converts a boolean value to its invert.
    /// </summary>
    [ValueConversion(typeof(Boolean), typeof(Boolean))]
    public class BooleanInvertionConverter : IValueConverter
    {
        /// <summary>
        /// Converts a boolean value to its invert.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws on null or on a non-boolean value.
            var input = (bool)value;

            return !input;
        }

        /// <summary>
        /// Its inverted back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Inverting is its own inverse, so the same logic serves both directions.
            var input = (bool)value;

            return !input;
        }
    }
}
