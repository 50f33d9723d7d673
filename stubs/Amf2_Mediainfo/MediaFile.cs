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
                // Ogg Opus is at home under .opus and .ogg alike.
                if (CommonFileExtension == ".opus" && uri.FileExtension.ToLowerInvariant() == ".ogg")
                {
                    CommonFileExtension = ".ogg";
                }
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
            if (n >= 8 && ascii.Substring(4, 4) == "ftyp")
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
                return (b[1] & 0x06) == 0 ? ".aac" : ".mp3";
            }
            return "";
        }
        #endregion

        public void Dispose()
        {
        }
    }
}
