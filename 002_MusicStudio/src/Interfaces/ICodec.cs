/*
 * Contract for an audio codec: identity, file extensions, settings page, audio format parameters
 * and bit rate limits, a dirty flag, and loading and storing settings under a base ID.
 */
namespace MusicStudio.Interfaces
{
    public interface ICodec
    {
        // ICodec Props
        string Name{get;}
        string ID{get;}
        string[] FileExtension{get;}
        string SettingsPage{get;}

        int SampleRate{get;set;}
        int Channels{get;set;}
        int BytesPerSample{get;set;}
        double AudioQuality{get;set;}
        int KBitRateNominal{get;set;}
        int KBitRateMin{get;set;}
        int KBitRateMax{get;set;}
        int BitsPerSample { get; set; }
        /// <summary>
        /// Dirty is settable by callers as well as by the implementation.
        /// </summary>
        bool Dirty { get; set; }

        // ICodec Methods
        void Load(string baseID);
        void Store(string baseID);
        /// <summary>
        /// Formats the codec using the given separator; this is an overload alongside the
        /// parameterless ToString.
        /// </summary>
        string ToString(string sSeparator);
    }
}
