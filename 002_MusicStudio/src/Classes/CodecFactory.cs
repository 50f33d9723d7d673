using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes
{
    /// <summary>
    /// Methods to initialize and query the list of codecs that MusicStudio supports.
    /// </summary>
    public class CodecFactory
    {
        /// <summary>
        /// The list is filled only by Init and never cleared, so calling Init twice registers every
        /// enabled codec twice.
        /// </summary>
        private static List<ICodec> codecs = new List<ICodec>();

        /// <summary>
        /// Initializes the codec factory.
        /// </summary>
        public static void Init()
        {
            // Registration order decides which codec FindCodecByName returns when a name fragment
            // matches several codecs.
            if (AppInfo.Features.EnableMp3Support) codecs.Add(new Codecs.MP3Codec());
            if (AppInfo.Features.EnableWmaSupport) codecs.Add(new Codecs.WMACodec());
            if (AppInfo.Features.EnableOggSupport) codecs.Add(new Codecs.OGGCodec());
            if (AppInfo.Features.EnableWavSupport) codecs.Add(new Codecs.WAVCodec());
            if (AppInfo.Features.EnableFlacSupport) codecs.Add(new Codecs.FLACCodec());
            if (AppInfo.Features.EnableOpusSupport) codecs.Add(new Codecs.OPUSCodec());
            if (AppInfo.Features.EnableAacSupport) codecs.Add(new Codecs.AACCodec());
        }

        /// <summary>
        /// Finds a codec by its name.
        /// </summary>
        public static ICodec FindCodecByName(string name)
        {
            foreach (ICodec codec in codecs)
            {
                // This is a case-insensitive substring match, so the first codec whose name
                // contains the fragment wins. A null name throws here.
                if (codec.Name.ToLower().Contains(name.ToLower()))
                {
                    return codec;
                }
            }

            // Returns null when nothing matches or Init has not run.
            return null;
        }

        /// <summary>
        /// Returns a read-only list of all supported codecs.
        /// </summary>
        public static ReadOnlyCollection<ICodec> Codecs
        {
            get { return codecs.AsReadOnly(); }
        }
    }
}
