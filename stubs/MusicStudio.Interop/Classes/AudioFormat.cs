// Replacement for the audio engine's target format: the encoder of the SoundFlow.Codecs.FFMpeg
// package chosen by the target file's extension (wav, mp3, flac; opus, and ogg as Ogg Opus, at 48 kHz).
using System;
using System.IO;
using SoundFlow.Interfaces;
using Uri = Peru.Uri;
using SfAudioFormat = SoundFlow.Structs.AudioFormat;
using SfSampleFormat = SoundFlow.Enums.SampleFormat;

namespace MusicStudio.Interop.Classes
{
    /// <summary>
    /// An output file and its encoding. The codec follows the file's extension, looked up in front
    /// of a temp suffix "mstemp" ("a.mp3mstemp" is MP3). Bit rates are in bit/s; the encoders
    /// use their default rates.
    /// </summary>
    public class AudioFormat : IDisposable
    {
        #region Members
        private const string TempSuffix = "mstemp";
        private readonly string m_path;
        private readonly int m_bytesPerSample;
        private readonly int m_bitrate;
        private FileStream m_file;
        private ISoundEncoder m_encoder;
        private long m_frames;
        #endregion

        public AudioFormat(Uri target, int rate, int channels, int bytesPerSample, double quality, int bitrate, int minBitrate, int maxBitrate)
        {
            m_path = AudioSource.ToNativePath(target);
            string ext = TargetExtension(m_path);
            // The FFmpeg build of SoundFlow.Codecs.FFMpeg has no Vorbis encoder (its "ogg" is Ogg FLAC, which tag
            // libraries cannot tag), so .ogg files get Ogg Opus.
            FormatId = ext == "ogg" ? "opus" : Array.IndexOf(new[] { "wav", "mp3", "flac", "opus" }, ext) >= 0 ? ext : null;
            Rate = FormatId == "opus" ? 48000 : rate;
            Channels = channels;
            m_bytesPerSample = bytesPerSample;
            m_bitrate = bitrate;
        }

        #region Properties
        /// <summary>
        /// True when the extension names a codec that encodes.
        /// </summary>
        public bool IsOk
        {
            get { return FormatId != null; }
        }

        /// <summary>
        /// True while the output file is being written.
        /// </summary>
        public bool IsOpened
        {
            get { return m_encoder != null; }
        }

        internal string FormatId { get; private set; }

        internal int Rate { get; private set; }

        internal int Channels { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// Lower-case extension without dot of a file written under a temp name "x.mp3mstemp" or
        /// its final name "x.mp3".
        /// </summary>
        internal static string TargetExtension(string path)
        {
            string name = Path.GetFileName(path).ToLowerInvariant();
            if (name.EndsWith(TempSuffix))
            {
                name = name.Substring(0, name.Length - TempSuffix.Length);
            }
            return Path.GetExtension(name).TrimStart('.');
        }

        /// <summary>
        /// Expected size in bytes of that many seconds: PCM size for WAV, about 60 % of it for
        /// FLAC, the nominal bit rate (or the codec's usual one) for the lossy codecs.
        /// </summary>
        public long getEstimatedFileSize(int seconds)
        {
            long pcm = (long)seconds * Rate * Channels * m_bytesPerSample;
            switch (FormatId)
            {
                case "wav":
                    return 44 + pcm;
                case "flac":
                    return pcm * 6 / 10;
                default:
                    return (long)seconds * (m_bitrate > 0 ? m_bitrate : 128000) / 8;
            }
        }

        /// <summary>
        /// Creates the output file and its encoder.
        /// </summary>
        internal void Open()
        {
            m_file = File.Create(m_path);
            m_encoder = DecoderStream.Factory.CreateEncoder(m_file, FormatId, new SfAudioFormat { Format = SfSampleFormat.F32, Channels = Channels, SampleRate = Rate });
        }

        internal void Write(float[] buf, int frames)
        {
            m_encoder.Encode(new Span<float>(buf, 0, frames * Channels));
            m_frames += frames;
        }

        /// <summary>
        /// Finishes and closes the output file.
        /// </summary>
        public void Close()
        {
            if (m_encoder != null)
            {
                m_encoder.Dispose();
                m_encoder = null;
            }
            if (m_file != null)
            {
                m_file.Dispose();
                m_file = null;
                FinishHeader();
            }
        }

        /// <summary>
        /// Writes the lengths the streaming encoder leaves open: the RIFF and data chunk sizes of
        /// a WAV, the total sample count of a FLAC stream.
        /// </summary>
        private void FinishHeader()
        {
            if (FormatId != "wav" && FormatId != "flac")
            {
                return;
            }
            using (FileStream file = new FileStream(m_path, FileMode.Open, FileAccess.ReadWrite))
            {
                byte[] head = new byte[Math.Min(file.Length, 512)];
                file.ReadExactly(head, 0, head.Length);
                if (FormatId == "wav")
                {
                    int data = System.Text.Encoding.ASCII.GetString(head).IndexOf("data");
                    BitConverter.GetBytes((int)file.Length - 8).CopyTo(head, 4);
                    BitConverter.GetBytes((int)(file.Length - data - 8)).CopyTo(head, data + 4);
                }
                else
                {
                    // STREAMINFO: 36-bit total sample count in the low bits of bytes 18..25.
                    ulong bits = 0;
                    for (int i = 18; i < 26; i++)
                    {
                        bits = bits << 8 | head[i];
                    }
                    bits = (bits & ~0xFFFFFFFFFUL) | ((ulong)m_frames & 0xFFFFFFFFFUL);
                    for (int i = 25; i >= 18; i--, bits >>= 8)
                    {
                        head[i] = (byte)bits;
                    }
                }
                file.Position = 0;
                file.Write(head, 0, head.Length);
            }
        }

        public void Dispose()
        {
            Close();
        }
        #endregion
    }
}
