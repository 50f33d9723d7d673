/*
 * Holds WMA output settings as a bindable object: sample rate, channels, sample width and a
 * nominal bitrate in kbit/s, with change notifications from the property setters. Load reads each
 * value from AppInfo.ValueStore under a key made by putting a setting name in place of %SETTING%
 * in the base ID and replaces any value outside its allowed set. Store writes the same four keys.
 * AudioQuality, KBitRateMin, KBitRateMax and Quality are plain properties that are neither loaded
 * nor stored here, and Settings always returns null.
 */
using MusicStudio.Classes;
using MusicStudio.Interfaces;
using System;
using System.Windows.Controls;

namespace MusicStudio.Codecs
{
    class WMACodec : BaseBindingItem, ICodec
    {
        /// <summary>
        /// Ascending list whose last entry is the fallback; unlike WAV, the lowest rate here is
        /// 11025.
        /// </summary>
        private int[] sampleRates = { 11025, 16000, 22050, 32000, 44100, 48000 };
        private int sampleRate = 44100;

        /// <summary>
        /// Allowed nominal bitrates in kbit/s, ascending, so the last entry (192) is the highest.
        /// </summary>
        private int[] bitrates = { 8, 10, 12, 16, 20, 32, 40, 48, 64, 96, 128, 160, 192 };
        /// <summary>
        /// The field starts at 160, but Load replaces it with the stored or fallback value.
        /// </summary>
        private int kBitRateNominal = 160;

        private int channels = 2;
        private int bytesPerSample = 2;

        public WMACodec()
        {
        }

        public string Name
        {
            get { return "WMA"; }
        }

        public string ID
        {
            get { return "wma"; }
        }

        public string[] FileExtension
        {
            get { return new string[] { ".wma" }; }
        }

        public ContentControl Settings
        {
            get { return null; }
        }

        public int SampleRate
        {
            get { return sampleRate; }
            set
            {
                sampleRate = value;
                OnPropertyChanged("SampleRate");
            }
        }

        public int Channels
        {
            get { return channels; }
            set
            {
                channels = value;
                OnPropertyChanged("Channels");
            }
        }

        public int BytesPerSample
        {
            get { return bytesPerSample; }
            set
            {
                bytesPerSample = value;
                OnPropertyChanged("BytesPerSample");
                OnPropertyChanged("BitsPerSample");
            }
        }

        public int BitsPerSample
        {
            get { return bytesPerSample * 8; }
            set
            {
                // Integer division truncates, so 12 bits stores 1 byte and then reads back as 8.
                bytesPerSample = value / 8;
                OnPropertyChanged("BitsPerSample");
                OnPropertyChanged("BytesPerSample");
            }
        }

        public double AudioQuality
        {
            get; set;
        }

        public int KBitRateNominal
        {
            get { return kBitRateNominal; }
            set
            {
                kBitRateNominal = value;
                OnPropertyChanged("KBitRateNominal");
            }
        }

        public int KBitRateMin
        {
            get;
            set;
        }

        public int KBitRateMax
        {
            get;
            set;
        }

        public Types.Quality Quality { get; set; }

        public string SettingsPage
        {
            get { return "Codecs/WMA/WMASettings.xaml"; }
        }

        public void Load(string baseID)
        {
            // Fields are assigned directly, so loading raises no PropertyChanged; bound views
            // refresh only through later property sets.
            sampleRate = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), 44100);
            if (Array.IndexOf(sampleRates, sampleRate) == -1)
            {
                sampleRate = sampleRates[sampleRates.Length - 1]; // select highest rate
            }

            channels = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), 2);
            if (channels != 1 && channels != 2)
            {
                channels = 2;
            }

            // The fallback passed here is 192000, which is not in the kbit/s list, so when nothing
            // is stored the check below replaces it with 192.
            kBitRateNominal = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), 192000);
            if (Array.IndexOf(bitrates, kBitRateNominal) == -1)
            {
                kBitRateNominal = bitrates[bitrates.Length - 1]; // select highest bitrate
            }

            bytesPerSample = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), 2);
            // Only 1 or 2 bytes per sample are kept; any other stored value becomes 2.
            if (bytesPerSample != 1 && bytesPerSample != 2)
            {
                bytesPerSample = 2;
            }
        }

        public void Store(string baseID)
        {
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), sampleRate);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), channels);
            // The property getter returns the same field, so the value written equals
            // kBitRateNominal.
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), KBitRateNominal);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), bytesPerSample);
        }

        public string ToString(string sSeparator = "\n")
        {
            // With the defaults after an empty load this gives "WMA\n44100 Hz\n192 kBit/s".
            return Name + sSeparator + SampleRate + " Hz" + sSeparator + kBitRateNominal + " kBit/s";
        }
    }
}
