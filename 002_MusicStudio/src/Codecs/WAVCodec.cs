/*
 * Holds WAV output settings as a bindable object: sample rate, channel count and sample width,
 * each raising change notifications when set through its property. Load reads the three values
 * from AppInfo.ValueStore under keys made by putting a setting name in place of %SETTING% in the
 * given base ID, and resets any value outside the supported set; Store writes the same three keys
 * back. AudioQuality and KBitRateNominal always read 0 and drop writes.
 */
using MusicStudio.Classes;
using MusicStudio.Interfaces;
using System;
using System.Windows.Controls;

namespace MusicStudio.Codecs
{
    public class WAVCodec : BaseBindingItem, ICodec
    {
        /// <summary>
        /// Supported rates in ascending order; Load falls back to the last entry, so a stored 96000
        /// becomes 48000.
        /// </summary>
        private int[] sampleRates = { 8000, 16000, 22050, 32000, 44100, 48000 };
        private int sampleRate = 44100;

        private int channels = 2;
        private int bytesPerSample = 2;

        public WAVCodec()
        {
        }

        public string Name
        {
            get { return "WAV"; }
        }

        public string ID
        {
            get { return "wav"; }
        }

        public string[] FileExtension
        {
            get { return new string[] { ".wav" }; }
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
            // The setter truncates: 24 bits gives 3 bytes, but 12 bits gives 1 byte and then reads
            // back as 8. Both names are notified, so views bound to either one refresh.
            get { return bytesPerSample * 8; }
            set
            {
                bytesPerSample = value / 8;
                OnPropertyChanged("BitsPerSample");
                OnPropertyChanged("BytesPerSample");
            }
        }

        public double AudioQuality
        {
            get { return 0; }
            set
            {
            }
        }

        public int KBitRateNominal
        {
            get { return 0; }
            set
            {
            }
        }

        public int KBitRateMin { get; set; }
        public int KBitRateMax { get; set; }

        public Types.Quality Quality { get; set; }

        public string SettingsPage
        {
            get { return "Codecs/WAV/WAVSettings.xaml"; }
        }

        public void Load(string baseID)
        {
            // Load writes the fields directly, so no PropertyChanged is raised; 44100 is the
            // fallback passed to LoadInt for a missing value.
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

            bytesPerSample = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), 2);
            // Only 8- and 16-bit samples are kept; a stored 3 (24-bit) is reset to 2.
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
            // With the defaults and the default separator this gives "WAV\n44100 Hz\n16 Bit".
            return Name + sSeparator + SampleRate + " Hz" + sSeparator + BitsPerSample + " Bit";
        }
    }
}
