/*
 * Describes the FLAC output format: a fixed name, ID, extension and settings page, plus a sample
 * rate and a channel count that raise change notifications for bindings. Load reads sample rate,
 * channels and bytes per sample from the application value store and forces each into its allowed
 * set. Store writes the same three fields back under the same keys.
 */
using MusicStudio.Classes;
using MusicStudio.Controls.Codec;
using MusicStudio.Interfaces;
using static MusicStudio.Types;

namespace MusicStudio.Codecs
{
    class FLACCodec : BaseBindingItem, ICodec
    {
        public FLACCodec() { }

        public string Name { get { return "FLAC"; } }
        public string ID { get { return "flac"; } }
        /// <summary>
        /// A new array is built on each read, so a caller that changes it does not change the
        /// codec.
        /// </summary>
        public string[] FileExtension { get { return new string[] { ".flac" }; } }

        int[] sampleRates = new int[] { 16000, 22050, 32000, 44100, 48000 };
        int sampleRate = 44100;
        public int SampleRate
        {
            get { return sampleRate; }
            set { sampleRate = value; OnPropertyChanged("SampleRate"); }
        }
        int channels = 2;
        int bytesPerSample = 2;
        public int Channels
        {
            get { return channels; }
            set { channels = value; OnPropertyChanged("Channels"); }
        }

        /// <summary>
        /// Both sample size properties report 16-bit values and discard any assignment.
        /// </summary>
        public int BytesPerSample { get { return 2; } set { } }
        public int BitsPerSample { get { return 16; } set { } }


        public double AudioQuality { get; set; }
        public int KBitRateNominal { get; set; }
        public int KBitRateNominalIndex { get; set; }

        public int KBitRateMin { get; set; }
        public int KBitRateMax { get; set; }


        public Quality Quality { get; set; }

        public string SettingsPage { get { return "Codecs/FLAC/FLACSettings.xaml"; } }

        public void Load(string baseID)
        {
            // Each key is baseID with its %SETTING% token replaced by the setting name, so baseID
            // needs that token to keep the keys apart. Fields are set directly, so no change
            // notifications fire while loading.
            sampleRate = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), 44100); // 44100
            // A rate outside the list falls back to the list's last entry, so a stored 96000
            // becomes 48000.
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
            if (bytesPerSample != 1 && bytesPerSample != 2)
            {
                bytesPerSample = 2;
            }
        }

        public void Store(string baseID)
        {
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), sampleRate);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), channels);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), bytesPerSample);
        }

        public string ToString(string sSeparator = "\n")
        {
            return Name + sSeparator +
                   SampleRate + " Hz";
        }
    }
}
