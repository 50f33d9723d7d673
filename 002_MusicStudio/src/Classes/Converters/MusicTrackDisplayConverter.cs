using System;
using System.Windows.Data;
using System.Globalization;

namespace MusicStudio.Classes.Converters
{
    /// <summary>
    /// Converts a <see cref="MusicTrack"/> to its string representation.
    /// </summary>
    [ValueConversion(typeof(MusicTrack), typeof(string))]
    class MusicTrackDisplayConverter : IValueConverter
    {
        /// <summary>
        /// Converts the provided <paramref name="value"/> (<see cref="MusicTrack"/>)
        /// into a readable string form.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value passes through as null, but any other non-track value throws.
            if (value == null) return null;

            MusicTrack track = value as MusicTrack;

            if (track == null || parameter == null) throw new ArgumentException("No MusicTrack");

            string format = parameter as string;

            if (format == null || format.Length < 1) throw new ArgumentException("No format string");

            string tracknumber = track.TrackNumber;

            // A missing track number shows as "0".
            if (tracknumber == null || tracknumber.Length < 1) tracknumber = "0";
            
            // The track number is substituted first, and the remaining placeholders are filled by
            // FilenameGenerator.
            format = format.Replace("%TRACKNUMBER%", tracknumber);

            format = FilenameGenerator.ReplaceTrackValuesInFormatString(track, format, false);
            
            return format;
        }

        /// <summary>
        /// Converts the provided <paramref name="value"/> (string) back to a
        /// <see cref="MusicTrack"/>. This conversion is not implemented.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
