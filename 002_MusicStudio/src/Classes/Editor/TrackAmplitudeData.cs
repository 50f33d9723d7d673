/*
 * Holds the per-channel amplitude arrays a track carries as its Amplitudes data.
 */
namespace MusicStudio.Classes.Editor
{
    public class TrackAmplitudeData
    {
        public float[] LeftChannelAmplitude
        {
            get;
            set;
        }

        public float[] RightChannelAmplitude
        {
            get;
            set;
        }
    }
}
