/*
 * Contract for a track edit that spans a time range and can be split and cloned.
 */
using System;

namespace MusicStudio.Classes.Editor
{
    public interface ITrackModifier : ICloneable
    {
        double Timestamp { get; set; }
        double Duration { get; set; }

        /// <summary>
        /// Splits this modifier at the given timestamp and returns the resulting modifier;
        /// implementations decide how the range is shared between the two parts.
        /// </summary>
        ITrackModifier CutAt(double fAtTimeStamp);
    }
}
