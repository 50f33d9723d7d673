using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace MusicStudio.Classes.Converters
{
    /// <summary>
    /// Converts Boolean to or from System.Windows.Visibility.
    /// </summary>
    [ValueConversion(typeof(Boolean), typeof(Visibility))]
    public class InvertableBooleanToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Defines those parameters that can be passed to the converter.
        /// </summary>
        enum Parameters
        {
            /// <summary>
            /// Normal means: false = Collapsed, true = Visible
            /// </summary>
            Normal,
            /// <summary>
            /// Inverted means: false = Visible, true = Collapsed
            /// </summary>
            Inverted
        }

        /// <summary>
        /// Converts Boolean to System.Windows.Visibility
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool input = (bool)value;

            var inputParametr = Parameters.Normal;

            // A non-string parameter throws on the cast. A string other than "Normal" or
            // "Inverted" makes Enum.Parse throw, and it is case-sensitive.
            if (parameter != null && ((string)parameter).Length > 0)
            {
                inputParametr = (Parameters)Enum.Parse(typeof(Parameters), (string)parameter);
            }

            if (inputParametr == Parameters.Inverted)
                input = !input;

            // False maps to Collapsed, not Hidden, so the element gives up its layout space.
            return input ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Converts System.Windows.Visibility to Boolean.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility input = (Visibility)value;

            var inputParametr = Parameters.Normal;

            if (parameter != null && ((string)parameter).Length > 0)
            {
                inputParametr = (Parameters)Enum.Parse(typeof(Parameters), (string)parameter);
            }

            // Hidden and Collapsed both count as not visible.
            if (inputParametr == Parameters.Inverted)
                return input != Visibility.Visible;

            return input == Visibility.Visible;
        }
    }
}
