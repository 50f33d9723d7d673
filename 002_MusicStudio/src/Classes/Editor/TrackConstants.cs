/*
 * Fixed spacing, size and interval values for the track editor. They are static readonly fields,
 * so they are set once when the type is initialized and cannot be changed afterwards.
 */
namespace MusicStudio.Classes.Editor
{
    class TrackConstants
    {
        public static readonly double TrackValueInterval = 0.01;
        public static readonly double HeaderPanelHeight = 40;
        public static readonly double TrackRowHeightDistance = 10;
        public static readonly double TrackDistance = 0.001;
        public static readonly double CutDeleteDistanceToHeaderPanel = 2;
        public static readonly double CutDeleteDistanceToCutMarker = 4;
        public static readonly double CutMoveIconHeight = 16;
        public static readonly double CutMoveIconWidth = 16;
    }
}
