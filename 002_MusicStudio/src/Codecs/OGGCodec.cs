/*
 * Describes Ogg output with a fixed name, ID and extension, bindable sample rate, sample size and
 * nominal bit rate, and a channel count pinned at two. Load reads sample rate, channels, bytes per
 * sample and bit rate from the application value store and swaps each out-of-range value for a
 * fixed choice. Store writes those four fields back under the same keys. ToString builds a display
 * text from the name, rate and bit rate.
 */
using MusicStudio.Classes;
using MusicStudio.Controls.Codec;
using MusicStudio.Interfaces;
using static MusicStudio.Types;

namespace MusicStudio.Codecs
{
    public class OGGCodec : BaseBindingItem, ICodec
    {
        public OGGCodec() { }

        public string Name          { get { return "OGG"; } }
        public string ID            { get { return "ogg"; } }
        /// <summary>
        /// The array is built anew on each read, so a caller's edits do not reach the codec.
        /// </summary>
        public string[] FileExtension { get { return new string[] { ".ogg" }; } }

        int[] sampleRates = new int[] { 8000, 11025, 16000, 22050, 32000, 44100, 48000 };
        int sampleRate = 44100;
        public int SampleRate
        {
            get { return sampleRate; }
            set { sampleRate = value; OnPropertyChanged("SampleRate"); }
        }

        int[] bitrates = new int[] { 64, 96, 112, 128, 160, 192, 224, 256, 320, 500 };
        int kBitRateNominal = 192;
        int channels = 2;
        int bytesPerSample = 2;
        public int Channels         { get { return 2; }     set { OnPropertyChanged("Channels"); } } // Chanels are set to "2", no need for "MONO"
        public int BytesPerSample   { get { return bytesPerSample; } set { bytesPerSample = value; OnPropertyChanged("BytesPerSample"); OnPropertyChanged("BitsPerSample"); } }
        /// <summary>
        /// Shares bytesPerSample with BytesPerSample. The setter divides by 8 with integer
        /// division, so 24 gives 3 and 20 gives 2.
        /// </summary>
        public int BitsPerSample    { get { return bytesPerSample * 8; } set { bytesPerSample = value / 8; OnPropertyChanged("BitsPerSample"); OnPropertyChanged("BytesPerSample"); } }
        public double AudioQuality  { get { return 0.0; } set { } }
        public int KBitRateNominal  { get { return kBitRateNominal; } set { kBitRateNominal = value; OnPropertyChanged("KBitRateNominal"); } }
        /// <summary>
        /// These are plain auto-properties, and Load and Store leave them and Quality untouched.
        /// </summary>
        public int KBitRateMin      { get; set; }
        public int KBitRateMax      { get; set; }
        public Quality Quality      { get; set; }



        public string SettingsPage { get { return "Codecs/OGG/OGGSettings.xaml"; } }

        public void Load(string baseID)
        {
            // Each key is baseID with %SETTING% replaced by the setting name. Fields are set
            // directly, so no notifications fire during Load.
            sampleRate = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), 44100); // 44100
            if (System.Array.IndexOf<int>(sampleRates, sampleRate) == -1)
            {
                sampleRate = sampleRates[sampleRates.Length - 1];
            }
            channels = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), 2);
            if (channels != 1 && channels != 2)
            {
                channels = 2;
            }
            bytesPerSample = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), 2);
            // Only 1 or 2 bytes per sample survive loading, and any other stored value, such as 3,
            // becomes 2.
            if (bytesPerSample != 1 && bytesPerSample != 2)
            {
                bytesPerSample = 2;
            }
            kBitRateNominal = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), 320); // 320
            // An unknown bit rate becomes the list's last entry, so a stored 150 turns into 500.
            if (System.Array.IndexOf<int>(bitrates, kBitRateNominal) == -1)
            {
                kBitRateNominal = bitrates[bitrates.Length - 1];
            }
        }

        public void Store(string baseID)
        {
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), sampleRate);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), channels);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), bytesPerSample);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), kBitRateNominal);
        }

        public string ToString(string sSeparator = "\n")
        {
            // Produces, for example, OGG, 44100 Hz and 320 kBit/s joined by the separator.
            return Name + sSeparator +
                   SampleRate + " Hz" + sSeparator +
                   KBitRateNominal + " kBit/s";
        }
    }
}
