/*
 * Converts a number of seconds to a TimeSpan's default text form and parses h:m:s text back to a
 * total number of seconds.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace MusicStudio.Classes.Converters
{
    /// <summary>
    /// Converts the time to a readable string
    /// </summary>
    public class TimeToStringConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Converts the time to a readable string
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double input = (double)value;

            int hours = 0;
            int mins = 0;
            int secs = 0;

            // Fractions are truncated at each step. For example, 3725.9 gives secs 5, then 62.098
            // gives mins 2, then hours 1, and the result displays as 01:02:05.
            secs = (int)(input % 60);
            input /= 60;
            mins = (int)(input % 60);
            input /= 60;
            hours = (int)(input);

            TimeSpan time = new TimeSpan(hours, mins, secs);
            
            return String.Format("{0}", time);
        }

        /// <summary>
        /// Converts the time back to the number of seconds
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string time = value.ToString();
            TimeSpan timeSpan;

            // Accepts s, m:s or h:m:s with digits only. Text that does not match yields zero
            // seconds.
            String regex = "^(((?<hour>\\d+):)?(?<minute>\\d+):)?(?<second>\\d+)$";
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(regex);
            System.Text.RegularExpressions.Match m = r.Match(time);

            if (m.Success)
            {
                int hh;
                // An absent hour or minute group has an empty value, so TryParse leaves that part
                // at 0.
                int.TryParse(m.Groups["hour"].Value, out hh);
                int mi;
                int.TryParse(m.Groups["minute"].Value, out mi);
                int ss = Int32.Parse(m.Groups["second"].Value);

                timeSpan = new TimeSpan(hh, mi, ss);
            }
            else timeSpan = new TimeSpan(0);

            // For example, "1:02:05" returns 3725. Minute or second parts above 59 are allowed and
            // simply add up.
            return timeSpan.TotalSeconds;
        }
    }
}
