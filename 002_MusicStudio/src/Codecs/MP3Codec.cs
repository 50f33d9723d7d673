/*
 * Describes MP3 output: a fixed name, ID and extension, and bindable sample rate, channels, sample
 * size and nominal bit rate. Load pulls channels, bit rate, sample rate and bytes per sample from
 * the application value store and replaces any value outside its allowed set. Store writes the
 * same four fields back under the same keys. ToString joins the name, rate and bit rate for
 * display.
 */
using MusicStudio.Classes;
using MusicStudio.Controls.Codec;
using MusicStudio.Interfaces;

namespace MusicStudio.Codecs
{
    class MP3Codec : BaseBindingItem, ICodec
    {
        public MP3Codec() { }

        public string Name { get { return "MP3"; } }
        public string ID { get { return "mp3"; } }
        public string[] FileExtension { get { return new string[] { ".mp3" }; } }

        int[] sampleRates = new int[] { 8000, 11025, 16000, 22050, 32000, 44100, 48000 };
        int sampleRate = 44100;
        public int SampleRate
        {
            get { return sampleRate; }
            // Also raises a notification under the name SampleRateIndex, so anything bound to that
            // name re-reads after a rate change.
            set { sampleRate = value; OnPropertyChanged("SampleRate"); OnPropertyChanged("SampleRateIndex"); }
        }

        int[] bitrates = new int[] { 32, 64, 96, 128, 160, 192, 256, 320 };
        /// <summary>
        /// Holds 192 only until Load runs, because Load's own default for a missing key is 320.
        /// </summary>
        int kBitRateNominal = 192;
        int channels = 2;
        int bytesPerSample = 2;
        public int Channels
        {
            get { return channels; }
            set { channels = value; OnPropertyChanged("Channels"); }
        }

        public int BytesPerSample { get { return bytesPerSample; } set { bytesPerSample = value; OnPropertyChanged("BytesPerSample"); OnPropertyChanged("BitsPerSample"); } }
        /// <summary>
        /// Bits and bytes share one field. The setter divides by 8 with integer division, so 16
        /// gives 2 and 12 gives 1.
        /// </summary>
        public int BitsPerSample { get { return bytesPerSample * 8; } set { bytesPerSample = value / 8; OnPropertyChanged("BitsPerSample"); OnPropertyChanged("BytesPerSample"); } }
        public int BytesPerSampleIndex { get; set; }
        public double AudioQuality { get { return 0.0; } set { } }
        public int KBitRateNominal { get { return kBitRateNominal; } set { kBitRateNominal = value; OnPropertyChanged("KBitRateNominal"); } }
        /// <summary>
        /// Min and max bit rates read as -1 and ignore assignments, so only the nominal rate is
        /// kept.
        /// </summary>
        public int KBitRateMin { get { return -1; } set { } }
        public int KBitRateMax { get { return -1; } set { } }


        public string SettingsPage { get { return "Codecs/MP3/MP3Settings.xaml"; } }

        public void Load(string baseID)
        {
            // Keys come from replacing the %SETTING% token in baseID. Fields are written directly,
            // so Load raises no change notifications.
            channels = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), 2);
            if (channels != 1 && channels != 2)
            {
                channels = 2;
            }
            kBitRateNominal = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), 320); // 320
            // A bit rate not in the list becomes its last entry, so a stored 100 turns into 320.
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
            // With the default separator this gives, for example, MP3, 44100 Hz and 320 kBit/s on
            // three lines.
            return Name + sSeparator +
                   SampleRate + " Hz" + sSeparator +
                   KBitRateNominal + " kBit/s";
        }
    }
}
