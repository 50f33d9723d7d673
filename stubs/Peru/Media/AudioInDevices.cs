// Stand-in for the maker's base framework (Peru.Media): sound-card inputs. No capture device is
// used; each device opens in the asked format and gives silence (the capture source produces it).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Peru.Types;

namespace Peru.Media
{
    /// <summary>
    /// The system's audio inputs: one silent device for each API the program offers.
    /// </summary>
    public static class System
    {
        private static readonly List<AudioInDevice> m_audioInDevices = new List<AudioInDevice>
        {
            new AudioInDevice(MediaAPI.MMSYSTEM),
            new AudioInDevice(MediaAPI.DIRECTSHOW),
            new AudioInDevice(MediaAPI.WASAPI)
        };

        /// <summary>The input devices.</summary>
        public static List<AudioInDevice> AudioInDevices
        {
            get { return m_audioInDevices; }
        }
    }

    /// <summary>
    /// A PCM format an input device records in.
    /// </summary>
    public class AudioInFormat : IDisposable
    {
        /// <summary>Makes the format.</summary>
        public AudioInFormat(int sampleRate, int channels, int bytesPerSample)
        {
            SampleRate = sampleRate;
            Channels = channels;
            BytesPerSample = bytesPerSample;
        }

        /// <summary>Samples per second.</summary>
        public int SampleRate { get; }

        /// <summary>Channel count.</summary>
        public int Channels { get; }

        /// <summary>Bytes per sample and channel.</summary>
        public int BytesPerSample { get; }

        /// <summary>Nothing to release.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A silent sound-card input. Devices live as long as the process, so Dispose only closes.
    /// </summary>
    public class AudioInDevice : IDisposable
    {
        #region Fields

        private readonly GCHandle m_handle;
        private AudioInFormat m_format;

        #endregion

        #region Construction

        internal AudioInDevice(MediaAPI api)
        {
            MediaAPI = api;
            Name = "Silent input (" + api + ")";
            Volume = 1.0;
            m_handle = GCHandle.Alloc(this, GCHandleType.Weak);
        }

        /// <summary>Closes the device.</summary>
        public void Dispose()
        {
            Close();
        }

        #endregion

        #region Properties

        /// <summary>The device's name.</summary>
        public string Name { get; }

        /// <summary>The API the device is reached through.</summary>
        public MediaAPI MediaAPI { get; }

        /// <summary>Always present.</summary>
        public AudioDeviceState State { get { return AudioDeviceState.PRESENT; } }

        /// <summary>Input volume, 0 to 1.</summary>
        public double Volume { get; set; }

        /// <summary>A handle identifying this device.</summary>
        public IntPtr Instance { get { return GCHandle.ToIntPtr(m_handle); } }

        /// <summary>True between Open and Close.</summary>
        public bool IsOpened { get { return m_format != null; } }

        #endregion

        #region Methods

        /// <summary>
        /// Any PCM format can be recorded (it is silence), so this is the asked one.
        /// </summary>
        public AudioInFormat FindBestFittingAudioFormat(int sampleRate, int channels, int bytesPerSample)
        {
            return new AudioInFormat(sampleRate, channels, bytesPerSample);
        }

        /// <summary>Opens the device in the given format.</summary>
        public void Open(AudioInFormat format)
        {
            m_format = format;
        }

        /// <summary>Closes the device.</summary>
        public void Close()
        {
            m_format = null;
        }

        /// <summary>
        /// Starts capturing; silence needs no device, so the capture source produces it itself.
        /// </summary>
        public void StartRecording()
        {
        }

        #endregion
    }
}
