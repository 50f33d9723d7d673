using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using Ash_Lang2.Interop;

namespace MusicStudio.Classes.Converters
{
    /// <summary>
    /// Converts seconds to a readable string
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class SecondsToTimeConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Converts seconds to a readable string
        /// </summary>
        /// <param name="value">The seconds as a double.</param>
        /// <param name="targetType">The data type of the binding source property, which is always a string.</param>
        /// <param name="parameter">
        /// The TimeSpan format string; defaults to "hh\:mm\:ss".
        /// "[h\:]" will show the hour, only if the time is hour or more
        /// "[d\.]" will prefix the days, only if the time is day or more
        /// </param>
        /// <param name="culture">The culture of the converter.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double res = 0;

            // The value goes through its string form, so numeric strings are accepted too. A null
            // value throws a NullReferenceException.
            if (!double.TryParse(value.ToString(), out res))
                throw new ArgumentException("Cannot convert value to double");

            // FromSeconds rounds to whole milliseconds and throws on NaN or on out-of-range
            // values.
            TimeSpan tmp = TimeSpan.FromSeconds(res);
            string formatString = parameter as string;

            if (formatString == null || formatString.Length < 1) formatString = "hh\\:mm\\:ss";
            // The hours part is shown when the time has any hours or days. For example, 59 minutes
            // gives "59:00" instead of "00:59:00" when the format is "[h\:]mm\:ss".
            if (formatString.Contains("[h\\:]")) formatString = formatString.Replace("[h\\:]", (tmp.Hours > 0 || tmp.Days > 0) ? "h\\:" : "");

            bool days = false;
            if (formatString.Contains("[d\\.]"))
            {
                formatString = formatString.Replace("[d\\.]", "");
                // The day count is removed from the format and written as a localized word
                // instead. For example, 90000 seconds with "[d\.]hh\:mm\:ss" gives "1 Day
                // 01:00:00".
                days = tmp.Days > 0; 
            }

            // TimeSpan formats need literal separators escaped with backslashes, otherwise this
            // throws a FormatException.
            string formattedData = tmp.ToString(formatString);

            if (days) 
                formattedData = String.Format("{0} {1} {2}", tmp.Days, tmp.Days == 1 ? Lang._("MusicStudio.SecondsToTimeConverter.day", "Day") : Lang._("MusicStudio.SecondsToTimeConverter.days", "Days"), formattedData);

            return formattedData;
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
