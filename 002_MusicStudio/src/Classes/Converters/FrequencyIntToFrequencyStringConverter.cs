/*
 * Maps a zero-based index from a binding to a short text label, in one direction only.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace MusicStudio.Classes.Converters
{
    /// <summary>
    /// Converts frequency value to its string representation.
    /// </summary>
    class FrequencyIntToFrequencyStringConverter : IValueConverter
    {
        /// <summary>
        /// Converts a frequency value into a readable string form.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // The value is unboxed straight to int, so null throws NullReferenceException and a
            // boxed long or string throws InvalidCastException; neither reaches the empty-label
            // branch.
            int index = (int)value;

            // Indices 0 through 9 each return a fixed label, with large values written with a K
            // suffix (index 5 gives "1K"); any other index, including a negative one, gives an
            // empty string.
            if (index == 0)
                return "32";
            else if (index == 1)
                return "64";
            else if (index == 2)
                return "125";
            else if (index == 3)
                return "250";
            else if (index == 4)
                return "500";
            else if (index == 5)
                return "1K";
            else if (index == 6)
                return "2K";
            else if (index == 7)
                return "4K";
            else if (index == 8)
                return "8K";
            else if (index == 9)
                return "16K";
            else 
                return "";
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A two-way binding that writes back through this converter throws.
            throw new NotImplementedException();
        }

    }
}
