/*
 * A span between two doubles. It counts as a point when From and To differ by less than 0.01, for
 * example 2.000 and 2.005.
 */
using System;

namespace MusicStudio.Classes.Editor
{
    public class Range: ICloneable
    {
        public double From { get; set; }
        public double To { get; set; }

        public bool IsPoint
        {
            get
            {
                return Math.Abs(From - To) < 0.01;
            }
        }

        public object Clone()
        {
            return new Range(){ From = this.From, To = this.To };
        }
    }
}
