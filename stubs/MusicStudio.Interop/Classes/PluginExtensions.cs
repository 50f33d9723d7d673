// Replacement for the audio engine's list of openable file types: the extensions the FFmpeg
// decoders of SoundFlow.Codecs.FFMpeg open.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MusicStudio.Interop.Classes
{
    /// <summary>
    /// File extensions (with dot) of the audio and/or video files the decoders open.
    /// </summary>
    public class PluginExtensions : IDisposable
    {
        [Flags]
        public enum TypeEnum
        {
            FILEEXTENSION = 1,
            AUDIO = 2,
            VIDEO = 4
        }

        #region Members
        private static readonly string[] s_video = { ".mp4", ".m4v", ".mov", ".mkv", ".webm" };
        private readonly List<string> m_extensions = new List<string>();
        #endregion

        /// <summary>
        /// FILEEXTENSION alone means every type.
        /// </summary>
        public PluginExtensions(TypeEnum types)
        {
            if (types == TypeEnum.FILEEXTENSION)
            {
                types = TypeEnum.AUDIO | TypeEnum.VIDEO;
            }
            if (types.HasFlag(TypeEnum.AUDIO))
            {
                // "alac" names a codec inside .m4a, not an extension.
                m_extensions.AddRange(DecoderStream.Factory.SupportedFormatIds.Where(id => id != "alac").Select(id => "." + id));
            }
            if (types.HasFlag(TypeEnum.VIDEO))
            {
                m_extensions.AddRange(s_video);
            }
        }

        public int Count
        {
            get { return m_extensions.Count; }
        }

        public string this[int index]
        {
            get { return m_extensions[index]; }
        }

        public void Dispose()
        {
        }
    }
}
