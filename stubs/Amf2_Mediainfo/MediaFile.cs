// Replacement for the media information library (Amf2_Mediainfo): streams, duration and tags
// through the TagLibSharp package, and the file's real type from its first bytes.
using System;
using System.IO;
using System.Linq;
using System.Text;
using TagLib;
using Uri = Peru.Uri;

namespace Amf2_Mediainfo.Interop
{
    /// <summary>
    /// Facts about one media file. A file TagLib cannot read has no streams.
    /// </summary>
    public class MediaFile : IDisposable
    {
        public MediaFile(Uri uri)
        {
            string path = Peru.Pathes.UriToNativePath(uri);
            byte[] head = new byte[64];
            using (FileStream stream = System.IO.File.OpenRead(path))
            {
                int n = stream.Read(head, 0, head.Length);
                int skip = Id3Size(head, n);
                if (skip > 0 && skip < stream.Length)
                {
                    stream.Position = skip;
                    n = stream.Read(head, 0, head.Length);
                }
                CommonFileExtension = Sniff(head, n);
            }
            try
            {
                string type = CommonFileExtension.Length > 0 ? CommonFileExtension.Substring(1) : uri.FileExtension.TrimStart('.').ToLowerInvariant();
                using (TagLib.File file = TagLib.File.Create(path, "taglib/" + type, ReadStyle.Average))
                {
                    AudioStreamCount = file.Properties.Codecs.Count(c => c != null && c.MediaTypes.HasFlag(MediaTypes.Audio));
                    VideoStreamCount = file.Properties.Codecs.Count(c => c != null && c.MediaTypes.HasFlag(MediaTypes.Video));
                    Duration = file.Properties.Duration.TotalSeconds;
                    TrackName = file.Tag.Title;
                    ArtistName = file.Tag.FirstPerformer;
                    AlbumName = file.Tag.Album;
                    Genre = file.Tag.FirstGenre;
                    TrackPosition = file.Tag.Track == 0 ? "" : file.Tag.Track.ToString();
                }
            }
            catch (Exception)
            {
                AudioStreamCount = 0;
                VideoStreamCount = 0;
            }
            if (VideoStreamCount > 0)
            {
                CommonFileExtension = CommonFileExtension.Replace(".m4a", ".mp4").Replace(".wma", ".wmv").Replace(".mka", ".mkv");
            }
            // A type at home under several extensions keeps the file's own one of them.
            string own = uri.FileExtension.ToLowerInvariant();
            foreach (string[] names in s_sameType)
            {
                if (names[0] == CommonFileExtension && Array.IndexOf(names, own) > 0)
                {
                    CommonFileExtension = own;
                }
            }
        }

        #region Properties
        public int AudioStreamCount { get; private set; }

        public int VideoStreamCount { get; private set; }

        /// <summary>
        /// The usual extension of the file's real type, lower case with dot ("" if unknown).
        /// </summary>
        public string CommonFileExtension { get; private set; }

        /// <summary>
        /// Duration in seconds.
        /// </summary>
        public double Duration { get; private set; }

        public string TrackName { get; private set; }

        public string ArtistName { get; private set; }

        public string AlbumName { get; private set; }

        public string Genre { get; private set; }

        /// <summary>
        /// Track number as text, "" if none.
        /// </summary>
        public string TrackPosition { get; private set; }
        #endregion

        #region Type detection
        /// <summary>
        /// The extension a type is detected as, then the other extensions it is at home under.
        /// </summary>
        private static readonly string[][] s_sameType =
        {
            new[] { ".opus", ".ogg" },
            new[] { ".mp4", ".m4v", ".mov" },
            new[] { ".mkv", ".webm" },
            new[] { ".mka", ".webm" }
        };

        /// <summary>
        /// Length of a leading ID3v2 tag, 0 if none.
        /// </summary>
        private static int Id3Size(byte[] b, int n)
        {
            if (n < 10 || b[0] != 'I' || b[1] != 'D' || b[2] != '3')
            {
                return 0;
            }
            return 10 + (b[6] << 21 | b[7] << 14 | b[8] << 7 | b[9]) + ((b[5] & 0x10) != 0 ? 10 : 0);
        }

        /// <summary>
        /// The extension for the first bytes of a file (after an ID3v2 tag).
        /// </summary>
        private static string Sniff(byte[] b, int n)
        {
            string ascii = Encoding.ASCII.GetString(b, 0, n);
            if (ascii.StartsWith("RIFF") && n >= 12 && ascii.Substring(8, 4) == "WAVE")
            {
                return ".wav";
            }
            if (ascii.StartsWith("OggS"))
            {
                return ascii.Contains("OpusHead") ? ".opus" : ".ogg";
            }
            if (ascii.StartsWith("fLaC"))
            {
                return ".flac";
            }
            if (ascii.StartsWith("FORM") && n >= 12 && ascii.Substring(8, 3) == "AIF")
            {
                return ".aiff";
            }
            if (n >= 8 && Array.IndexOf(new[] { "ftyp", "moov", "mdat", "wide", "free", "skip" }, ascii.Substring(4, 4)) >= 0)
            {
                return ".m4a";
            }
            if (n >= 8 && b[0] == 0x30 && b[1] == 0x26 && b[2] == 0xB2 && b[3] == 0x75 && b[4] == 0x8E && b[5] == 0x66 && b[6] == 0xCF && b[7] == 0x11)
            {
                return ".wma";
            }
            if (n >= 4 && b[0] == 0x1A && b[1] == 0x45 && b[2] == 0xDF && b[3] == 0xA3)
            {
                return ".mka";
            }
            if (n >= 2 && b[0] == 0xFF && (b[1] & 0xE0) == 0xE0)
            {
                return (b[1] & 0x06) == 0 ? ".aac" : (b[1] & 0x06) == 0x04 ? ".mp2" : ".mp3";
            }
            string[] magics = { "ADIF", ".aac", "MAC ", ".ape", "wvpk", ".wv", "TTA1", ".tta", "ajkg", ".shn", "MPCK", ".mpc", "MP+", ".mpc", "tBaK", ".tak", ".RMF", ".ra", "DSD ", ".dsf", ".snd", ".au" };
            for (int i = 0; i < magics.Length; i += 2)
            {
                if (ascii.StartsWith(magics[i], StringComparison.Ordinal))
                {
                    return magics[i + 1];
                }
            }
            if (n >= 4 && b[0] == '.' && b[1] == 'r' && b[2] == 'a' && b[3] == 0xFD)
            {
                return ".ra";
            }
            if (n >= 2 && b[0] == 0x0B && b[1] == 0x77)
            {
                return ".ac3";
            }
            // Raw GSM 06.10: 33-byte frames, each starting with the signature nibble 0xD.
            if (n >= 34 && (b[0] & 0xF0) == 0xD0 && (b[33] & 0xF0) == 0xD0)
            {
                return ".gsm";
            }
            return "";
        }
        #endregion

        public void Dispose()
        {
        }
    }
}
