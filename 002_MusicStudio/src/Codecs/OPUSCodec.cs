/*
 * Describes Opus output: a fixed name, ID and extension, and bindable sample rate, channels,
 * sample size and nominal bit rate. Load fetches channels, bit rate, sample rate and bytes per
 * sample from the application value store and replaces any value outside its allowed set. Store
 * saves those four fields under the same keys. ToString renders the name, rate and bit rate as
 * display text.
 */
using MusicStudio.Classes;
using MusicStudio.Controls.Codec;
using MusicStudio.Interfaces;

namespace MusicStudio.Codecs
{
    class OPUSCodec : BaseBindingItem, ICodec
    {
        public OPUSCodec() { }

        public string Name { get { return "OPUS"; } }
        public string ID { get { return "opus"; } }
        public string[] FileExtension { get { return new string[] { ".opus" }; } }

        /// <summary>
        /// Load checks rates against this list, but a rate given through the SampleRate setter is
        /// not checked.
        /// </summary>
        int[] sampleRates = new int[] { 8000, 12000, 16000, 24000, 44100, 48000 };
        int sampleRate = 44100;
        public int SampleRate
        {
            get { return sampleRate; }
            // Also raises a change notice under the name SampleRateIndex for bindings that use
            // that name.
            set { sampleRate = value; OnPropertyChanged("SampleRate"); OnPropertyChanged("SampleRateIndex"); }
        }

        int[] bitrates = new int[] { 64, 96, 128, 160, 192, 256, 320, 510 };
        /// <summary>
        /// The field default of 160 applies only before Load, whose own default for a missing key
        /// is 320.
        /// </summary>
        int kBitRateNominal = 160;
        int channels = 2;
        int bytesPerSample = 2;
        public int Channels
        {
            get { return channels; }
            set { channels = value; OnPropertyChanged("Channels"); }
        }

        public int BytesPerSample { get { return bytesPerSample; } set { bytesPerSample = value; OnPropertyChanged("BytesPerSample"); OnPropertyChanged("BitsPerSample"); } }
        /// <summary>
        /// Integer division by 8 maps 16 bits to 2 bytes and 8 bits to 1, and both property names
        /// are notified.
        /// </summary>
        public int BitsPerSample { get { return bytesPerSample * 8; } set { bytesPerSample = value / 8; OnPropertyChanged("BitsPerSample"); OnPropertyChanged("BytesPerSample"); } }
        public int BytesPerSampleIndex { get; set; }
        public double AudioQuality { get { return 0.0; } set { } }
        public int KBitRateNominal { get { return kBitRateNominal; } set { kBitRateNominal = value; OnPropertyChanged("KBitRateNominal"); } }
        /// <summary>
        /// Only a nominal bit rate is kept, since min and max read as -1 and ignore assignments.
        /// </summary>
        public int KBitRateMin { get { return -1; } set { } }
        public int KBitRateMax { get { return -1; } set { } }



        public string SettingsPage { get { return "Codecs/OPUS/OPUSSettings.xaml"; } }

        public void Load(string baseID)
        {
            // Keys are baseID with %SETTING% swapped for the setting name. Direct field writes
            // mean no change notifications fire during Load.
            channels = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), 2);
            if (channels != 1 && channels != 2)
            {
                channels = 2;
            }
            kBitRateNominal = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), 320); // 320
            // A bit rate outside the list becomes the last entry, so a stored 100 turns into 510.
            if (System.Array.IndexOf<int>(bitrates, kBitRateNominal) == -1)
            {
                kBitRateNominal = bitrates[bitrates.Length - 1];
            }
            sampleRate = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), 44100); // 44100
            if (System.Array.IndexOf<int>(sampleRates, sampleRate) == -1)
            {
                sampleRate = sampleRates[sampleRates.Length - 1];
            }
            bytesPerSample = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), 2);
            if (bytesPerSample != 1 && bytesPerSample != 2)
            {
                bytesPerSample = 2;
            }
        }

        public void Store(string baseID)
        {
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), channels);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), kBitRateNominal);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), sampleRate);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), bytesPerSample);
        }

        public string ToString(string sSeparator = "\n")
        {
            return Name + sSeparator +
                   SampleRate + " Hz" + sSeparator +
                   KBitRateNominal + " kBit/s";
        }
    }
}
