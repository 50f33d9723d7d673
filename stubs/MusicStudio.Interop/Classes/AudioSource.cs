// Replacement for the audio engine's audio source: a decoded file (FFmpeg through
// SoundFlow.Codecs.FFMpeg), a track of the stand-in CD drive, the rendered editor track XML, or the
// live capture of the stand-in input device; always delivered in the asked rate and channel count.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Peru.Media;
using Uri = Peru.Uri;

namespace MusicStudio.Interop.Classes
{
    /// <summary>
    /// Audio to read, as interleaved float samples in the rate and channel count given at creation.
    /// </summary>
    public class AudioSource : IDisposable
    {
        #region Delegates
        /// <summary>
        /// Receives per-interval peaks (one value per channel and interval, interleaved); false stops.
        /// </summary>
        public delegate bool FetchStreamSamplesCallbackHandler(AudioSource source, double progress, float[] samples);

        /// <summary>
        /// Recording position in seconds; false stops the recording.
        /// </summary>
        public delegate bool RecordingCallbackHandler(double position);

        /// <summary>
        /// Recording levels of the left and right channel (0..1).
        /// </summary>
        public delegate void RecordingVolumeCallbackHandler(double left, double right);
        #endregion

        #region Members
        private readonly Func<SampleStream> m_open;
        private SampleStream m_stream;
        private readonly CaptureStream m_capture;
        #endregion

        #region Construction
        /// <summary>
        /// A file, or a track "&lt;disc URI&gt;/TrackNN.cda" of the stand-in drive.
        /// </summary>
        public AudioSource(Uri uri, int rate, int channels, int bytesPerSample, bool fetch)
        {
            Rate = rate;
            Channels = channels;
            try
            {
                string path = ResolvePath(uri);
                Duration = DecoderStream.GetDuration(path);
                m_open = () => ConvertStream.To(new DecoderStream(path), rate, channels);
                IsOk = true;
            }
            catch (Exception)
            {
                IsOk = false;
            }
        }

        /// <summary>
        /// The editor's track XML (see the program's TrackXmlWriter), rendered into one mix.
        /// </summary>
        public AudioSource(string trackXml, int rate, int channels, int bytesPerSample)
        {
            Rate = rate;
            Channels = channels;
            try
            {
                using (TrackMixStream probe = new TrackMixStream(trackXml, rate, channels))
                {
                    Duration = probe.Duration;
                }
                m_open = () => new TrackMixStream(trackXml, rate, channels);
                IsOk = true;
            }
            catch (Exception)
            {
                IsOk = false;
            }
        }

        /// <summary>
        /// Live capture from an opened input device; records until the recording callback says stop.
        /// </summary>
        public AudioSource(AudioInDevice device, int rate, int channels, int bytesPerSample)
        {
            Rate = rate;
            Channels = channels;
            IsOk = device != null && device.IsOpened;
            m_capture = new CaptureStream(rate, channels);
            m_stream = m_capture;
        }
        #endregion

        #region Properties
        public bool IsOk { get; private set; }

        /// <summary>
        /// True while the samples are being read.
        /// </summary>
        public bool IsOpened
        {
            get { return m_stream != null; }
        }

        /// <summary>
        /// Length in seconds (0 for a live capture).
        /// </summary>
        public double Duration { get; private set; }

        internal int Rate { get; private set; }

        internal int Channels { get; private set; }

        internal bool IsLive
        {
            get { return m_capture != null; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The stream of samples, opened from the start if it is not open.
        /// </summary>
        internal SampleStream Open()
        {
            if (m_stream == null)
            {
                m_stream = m_open();
            }
            return m_stream;
        }

        /// <summary>
        /// Reads the whole source and hands per-interval peaks to the handler about once a second.
        /// </summary>
        public void FetchStreamSamples(FetchStreamSamplesCallbackHandler handler, double interval)
        {
            int ch = Channels;
            int step = Math.Max(1, (int)Math.Round(interval * Rate));
            double total = Math.Max(1.0, Duration * Rate);
            float[] buf = new float[step * ch];
            float[] peaks = new float[100 * ch];
            long done = 0;
            using (SampleStream stream = m_open())
            {
                int count = 0;
                int got;
                do
                {
                    got = stream.Read(buf, step);
                    if (got > 0)
                    {
                        for (int c = 0; c < ch; c++)
                        {
                            float peak = 0;
                            for (int f = 0; f < got; f++)
                            {
                                peak = Math.Max(peak, Math.Abs(buf[f * ch + c]));
                            }
                            peaks[count * ch + c] = peak;
                        }
                        count++;
                        done += got;
                    }
                    if ((count == 100 || (got == 0 && count > 0)) && !handler(this, Math.Min(1.0, done / total), peaks.AsSpan(0, count * ch).ToArray()))
                    {
                        return;
                    }
                    if (count == 100)
                    {
                        count = 0;
                    }
                }
                while (got > 0);
            }
        }

        public void SetRecordingCallback(RecordingCallbackHandler callback)
        {
            m_capture.RecordingCallback = callback;
            m_capture.Start();
        }

        public void SetRecordingVolumeCallback(RecordingVolumeCallbackHandler callback)
        {
            m_capture.VolumeCallback = callback;
        }

        /// <summary>
        /// Closes the sample stream; the next read starts from the beginning.
        /// </summary>
        public void Close()
        {
            if (m_stream != null)
            {
                m_stream.Dispose();
                m_stream = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Native path of a file URI (a fragment or query is not part of the file).
        /// </summary>
        internal static string ToNativePath(Uri uri)
        {
            return Peru.Pathes.UriToNativePath(uri);
        }

        /// <summary>
        /// The file behind a URI: "TrackNN.cda" in a drive folder is the NN-th *.wav file of that
        /// folder in ordinal name order (the stand-in drive's audio CD).
        /// </summary>
        private static string ResolvePath(Uri uri)
        {
            Match track = Regex.Match(uri.Filename, @"^Track(\d+)\.cda$", RegexOptions.IgnoreCase);
            if (!track.Success)
            {
                return ToNativePath(uri);
            }
            string[] wavs = Directory.GetFiles(ToNativePath(uri.FolderURI), "*.wav");
            Array.Sort(wavs, StringComparer.Ordinal);
            return wavs[int.Parse(track.Groups[1].Value) - 1];
        }
        #endregion
    }
}
