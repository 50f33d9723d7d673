// Replacement for the audio engine's sample pipeline: decoding through the FFmpeg codecs of the
// SoundFlow.Codecs.FFMpeg package (its decoders keep the file's rate and channels), channel and
// band-limited sample-rate conversion, and the live capture clock.
using System;
using System.IO;
using System.Threading;
using SoundFlow.Codecs.FFMpeg;
using SoundFlow.Interfaces;
using SfAudioFormat = SoundFlow.Structs.AudioFormat;
using SfSampleFormat = SoundFlow.Enums.SampleFormat;

namespace MusicStudio.Interop.Classes
{
    /// <summary>
    /// A source of interleaved float samples.
    /// </summary>
    internal abstract class SampleStream : IDisposable
    {
        public int Rate { get; protected set; }
        public int Channels { get; protected set; }

        /// <summary>
        /// Reads up to frames frames into buf; returns the frames read, 0 at the end.
        /// </summary>
        public abstract int Read(float[] buf, int frames);

        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// A file decoded by FFmpeg, in its own rate and channel count.
    /// </summary>
    internal class DecoderStream : SampleStream
    {
        #region Members
        internal static readonly FFmpegCodecFactory Factory = new FFmpegCodecFactory();
        private readonly FileStream m_file;
        private readonly ISoundDecoder m_decoder;
        #endregion

        public DecoderStream(string path)
        {
            m_file = File.OpenRead(path);
            SfAudioFormat detected;
            m_decoder = Factory.TryCreateDecoder(m_file, out detected, null);
            if (m_decoder == null)
            {
                m_file.Dispose();
                throw new InvalidDataException("No decoder for " + path);
            }
            Rate = m_decoder.SampleRate;
            Channels = m_decoder.Channels;
        }

        /// <summary>
        /// Length in frames as the container states it, 0 if unknown.
        /// </summary>
        public long KnownFrames
        {
            get { return m_decoder.Length / Channels; }
        }

        public override int Read(float[] buf, int frames)
        {
            return m_decoder.Decode(new Span<float>(buf, 0, frames * Channels)) / Channels;
        }

        public override void Dispose()
        {
            m_decoder.Dispose();
            m_file.Dispose();
        }

        /// <summary>
        /// Duration of a file in seconds (decodes it when the container does not state it).
        /// </summary>
        public static double GetDuration(string path)
        {
            using (DecoderStream stream = new DecoderStream(path))
            {
                long frames = stream.KnownFrames;
                if (frames <= 0)
                {
                    float[] buf = new float[4096 * stream.Channels];
                    int n;
                    while ((n = stream.Read(buf, 4096)) > 0)
                    {
                        frames += n;
                    }
                }
                return (double)frames / stream.Rate;
            }
        }
    }

    /// <summary>
    /// Converts another stream to a channel count (duplicating or averaging channels) and a rate
    /// (windowed-sinc interpolation low-passed at 94 % of the lower rate's Nyquist frequency, so
    /// lowering the rate folds no higher tones back into the band).
    /// </summary>
    internal class ConvertStream : SampleStream
    {
        #region Members
        private const int Resolution = 512;
        private readonly SampleStream m_inner;
        private readonly double m_step;
        private readonly int m_half;
        private readonly float[] m_kernel;
        private float[] m_raw = new float[0];
        private float[] m_in = new float[0];
        private int m_inFrames;
        private double m_pos;
        private bool m_eof;
        #endregion

        public ConvertStream(SampleStream inner, int rate, int channels)
        {
            m_inner = inner;
            Rate = rate;
            Channels = channels;
            m_step = (double)inner.Rate / rate;
            if (m_step != 1)
            {
                // Blackman-windowed sinc over 24 zero crossings each side, tabulated in steps of
                // 1/Resolution input frame.
                double cutoff = 0.94 * Math.Min(1.0, 1.0 / m_step);
                m_half = (int)Math.Ceiling(24 / cutoff);
                m_kernel = new float[m_half * Resolution + 2];
                for (int j = 1; j < m_kernel.Length; j++)
                {
                    double x = (double)j / Resolution;
                    double window = x >= m_half ? 0 : 0.42 + 0.5 * Math.Cos(Math.PI * x / m_half) + 0.08 * Math.Cos(2 * Math.PI * x / m_half);
                    m_kernel[j] = (float)(Math.Sin(Math.PI * cutoff * x) / (Math.PI * x) * window);
                }
                m_kernel[0] = (float)cutoff;
            }
        }

        /// <summary>
        /// Wraps the stream only if its format differs.
        /// </summary>
        public static SampleStream To(SampleStream inner, int rate, int channels)
        {
            return (inner.Rate == rate && inner.Channels == channels) ? inner : new ConvertStream(inner, rate, channels);
        }

        public override int Read(float[] buf, int frames)
        {
            int ch = Channels;
            int n = 0;
            while (n < frames)
            {
                int i = (int)m_pos;
                if (i + m_half >= m_inFrames && !m_eof)
                {
                    Fill(i - m_half);
                    continue;
                }
                if (i >= m_inFrames)
                {
                    break;
                }
                for (int c = 0; c < ch; c++)
                {
                    buf[n * ch + c] = m_kernel == null ? m_in[i * ch + c] : 0;
                }
                if (m_kernel != null)
                {
                    // Frame k lies m_pos - k frames before the position (k <= i) or k - m_pos after it.
                    double frac = (m_pos - i) * Resolution;
                    int b = (int)frac;
                    float e = (float)(frac - b);
                    for (int k = Math.Max(0, i - m_half + 1); k <= i + m_half && k < m_inFrames; k++)
                    {
                        int t = k <= i ? (i - k) * Resolution + b : (k - i) * Resolution - b - 1;
                        float w = m_kernel[t] + (m_kernel[t + 1] - m_kernel[t]) * (k <= i ? e : 1 - e);
                        for (int c = 0; c < ch; c++)
                        {
                            buf[n * ch + c] += m_in[k * ch + c] * w;
                        }
                    }
                }
                n++;
                m_pos += m_step;
            }
            return n;
        }

        /// <summary>
        /// Drops the frames before index keep and appends newly decoded, channel-mapped frames.
        /// </summary>
        private void Fill(int keep)
        {
            int ch = Channels;
            int inCh = m_inner.Channels;
            keep = Math.Max(0, Math.Min(keep, m_inFrames));
            int left = m_inFrames - keep;
            const int block = 4096;
            if (m_raw.Length < block * inCh)
            {
                m_raw = new float[block * inCh];
            }
            if (m_in.Length < (left + block) * ch)
            {
                Array.Resize(ref m_in, (left + block) * ch);
            }
            Array.Copy(m_in, keep * ch, m_in, 0, left * ch);
            m_pos -= keep;
            m_inFrames = left;

            int got = m_inner.Read(m_raw, block);
            m_eof = got == 0;
            for (int f = 0; f < got; f++)
            {
                for (int c = 0; c < ch; c++)
                {
                    float v;
                    if (ch == 1 && inCh > 1)
                    {
                        v = 0;
                        for (int k = 0; k < inCh; k++)
                        {
                            v += m_raw[f * inCh + k];
                        }
                        v /= inCh;
                    }
                    else
                    {
                        v = m_raw[f * inCh + c % inCh];
                    }
                    m_in[(m_inFrames + f) * ch + c] = v;
                }
            }
            m_inFrames += got;
        }

        public override void Dispose()
        {
            m_inner.Dispose();
        }
    }

    /// <summary>
    /// Live capture from the stand-in input device: silence delivered in real time. A clock
    /// thread reports the position and levels until the recording callback says stop.
    /// </summary>
    internal class CaptureStream : SampleStream
    {
        #region Members
        private readonly DateTime m_start = DateTime.Now;
        private readonly Thread m_clock;
        private long m_framesRead;
        private volatile bool m_stopped;
        #endregion

        public CaptureStream(int rate, int channels)
        {
            Rate = rate;
            Channels = channels;
            m_clock = new Thread(RunClock) { IsBackground = true, Name = "Capture clock" };
        }

        public AudioSource.RecordingCallbackHandler RecordingCallback { get; set; }
        public AudioSource.RecordingVolumeCallbackHandler VolumeCallback { get; set; }

        /// <summary>
        /// Starts the clock (once).
        /// </summary>
        public void Start()
        {
            if (!m_clock.IsAlive && !m_stopped)
            {
                m_clock.Start();
            }
        }

        private void RunClock()
        {
            while (!m_stopped)
            {
                Thread.Sleep(100);
                AudioSource.RecordingVolumeCallbackHandler volume = VolumeCallback;
                if (volume != null)
                {
                    volume(0.0, 0.0);
                }
                AudioSource.RecordingCallbackHandler recording = RecordingCallback;
                if (recording != null && !recording((DateTime.Now - m_start).TotalSeconds))
                {
                    m_stopped = true;
                }
            }
        }

        public override int Read(float[] buf, int frames)
        {
            Start();
            while (!m_stopped && (DateTime.Now - m_start).TotalSeconds * Rate < m_framesRead + frames)
            {
                Thread.Sleep(20);
            }
            if (m_stopped)
            {
                return 0;
            }
            Array.Clear(buf, 0, frames * Channels);
            m_framesRead += frames;
            return frames;
        }

        public override void Dispose()
        {
            m_stopped = true;
        }
    }
}
