// Replacement for the audio engine's encoder: pulls the samples of an audio source into an audio
// format's output file.
using System;
using MusicStudio.Interop.Exceptions;

namespace MusicStudio.Interop.Classes
{
    /// <summary>
    /// Encodes an <see cref="AudioSource"/> into an <see cref="AudioFormat"/>.
    /// </summary>
    public class AudioEncoder : IDisposable
    {
        /// <summary>
        /// Progress 0..1 of the given stream; false stops the encode.
        /// </summary>
        public delegate bool AudioEncoderCallback(double progress, int stream);

        #region Members
        private readonly AudioSource m_source;
        private readonly AudioFormat m_format;
        #endregion

        public AudioEncoder(AudioSource source, AudioFormat format)
        {
            m_source = source;
            m_format = format;
        }

        public AudioEncoderCallback Callback { get; set; }

        /// <summary>
        /// Encodes until the source ends (a live source: until it is stopped) or the callback
        /// returns false, then closes the output file.
        /// </summary>
        public void Encode()
        {
            try
            {
                SampleStream stream = ConvertStream.To(m_source.Open(), m_format.Rate, m_format.Channels);
                m_format.Open();
                double total = Math.Max(1.0, m_source.Duration * m_format.Rate);
                float[] buf = new float[4096 * m_format.Channels];
                long done = 0;
                int got;
                while ((got = stream.Read(buf, 4096)) > 0)
                {
                    m_format.Write(buf, got);
                    done += got;
                    AudioEncoderCallback callback = Callback;
                    if (callback != null && !callback(m_source.IsLive ? 0.0 : Math.Min(1.0, done / total), 0))
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is MusicStudioInteropException || ex is UnauthorizedAccessException)
                {
                    throw;
                }
                throw new MusicStudioInteropException("The audio could not be encoded: " + ex.Message, ex);
            }
            finally
            {
                m_format.Close();
            }
        }

        public void Dispose()
        {
            Callback = null;
        }
    }
}
