// Replacement for the audio engine's file tags: reads and writes tags and cover pictures through
// the TagLibSharp package.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MusicStudio.Interop.Exceptions;
using TagLib;
using Uri = Peru.Uri;

namespace MusicStudio.Interop.Classes
{
    /// <summary>
    /// The tags of one audio file; opened on first use and written by <see cref="Store"/>.
    /// </summary>
    public class FileTag : IDisposable
    {
        /// <summary>
        /// The tag fields a file type can hold.
        /// </summary>
        [Flags]
        public enum Caps
        {
            Title = 1,
            Artist = 2,
            Album = 4,
            AlbumArtist = 8,
            TrackNo = 16,
            Year = 32,
            Genre = 64,
            CoverArt = 128
        }

        #region Members
        protected Uri uri;
        private TagLib.File m_file;
        #endregion

        public FileTag(Uri uri)
        {
            this.uri = uri;
        }

        #region Static
        /// <summary>
        /// The standard genre names.
        /// </summary>
        public static string[] GenreList
        {
            get { return Genres.Audio; }
        }

        /// <summary>
        /// True when the file type (by extension) can hold tags.
        /// </summary>
        public static bool AreSupported(Uri uri)
        {
            return AreSupported(uri.Filename);
        }

        public static bool AreSupported(string fileName)
        {
            return SupportedMimeType.AllExtensions.Contains(AudioFormat.TargetExtension(fileName));
        }

        /// <summary>
        /// Opens a file's tags, the type taken from its extension (in front of a temp suffix).
        /// </summary>
        internal static TagLib.File OpenTagFile(string path)
        {
            try
            {
                return TagLib.File.Create(path, "taglib/" + AudioFormat.TargetExtension(path), ReadStyle.Average);
            }
            catch (Exception ex)
            {
                if (ex is FileNotFoundException || ex is UnauthorizedAccessException)
                {
                    throw;
                }
                throw new FileTagException("The tags of '" + Path.GetFileName(path) + "' could not be read: " + ex.Message, ex);
            }
        }
        #endregion

        #region Text tags
        private Tag Tags
        {
            get
            {
                if (m_file == null)
                {
                    m_file = OpenTagFile(AudioSource.ToNativePath(uri));
                }
                return m_file.Tag;
            }
        }

        public string Title
        {
            get { return Tags.Title ?? ""; }
            set { Tags.Title = Text(value); }
        }

        public string Artist
        {
            get { return Tags.FirstPerformer ?? ""; }
            set { Tags.Performers = List(value); }
        }

        public string AlbumArtist
        {
            get { return Tags.FirstAlbumArtist ?? ""; }
            set { Tags.AlbumArtists = List(value); }
        }

        public string Album
        {
            get { return Tags.Album ?? ""; }
            set { Tags.Album = Text(value); }
        }

        public string Genre
        {
            get { return Tags.FirstGenre ?? ""; }
            set { Tags.Genres = List(value); }
        }

        public string Comment
        {
            get { return Tags.Comment ?? ""; }
            set { Tags.Comment = Text(value); }
        }

        /// <summary>
        /// Track number, "" if none; "3/12" is stored as 3.
        /// </summary>
        public string TrackNumber
        {
            get { return Tags.Track == 0 ? "" : Tags.Track.ToString(); }
            set { Tags.Track = Number(value); }
        }

        public string Year
        {
            get { return Tags.Year == 0 ? "" : Tags.Year.ToString(); }
            set { Tags.Year = Number(value); }
        }

        private static string Text(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        private static string[] List(string value)
        {
            return string.IsNullOrEmpty(value) ? new string[0] : new[] { value };
        }

        private static uint Number(string value)
        {
            uint n;
            return uint.TryParse((value ?? "").Split('/')[0].Trim(), out n) ? n : 0;
        }

        /// <summary>
        /// True when one of the tag types TagLib keeps for the file's format can hold the field
        /// (WAV: ID3v2, RIFF INFO, MovieID and DivX; MP3: ID3v1 and ID3v2; FLAC: Xiph and its picture
        /// blocks; Ogg: Xiph). A file of a supported type whose tags cannot be read answers true.
        /// </summary>
        public bool canHave(Caps caps)
        {
            if (!AreSupported(uri))
            {
                return false;
            }
            TagTypes holders = TagTypes.Id3v2 | TagTypes.Xiph | TagTypes.Ape | TagTypes.Apple | TagTypes.Asf | TagTypes.Matroska;
            switch (caps)
            {
                case Caps.Title:
                case Caps.Artist:
                    holders |= TagTypes.Id3v1 | TagTypes.RiffInfo | TagTypes.MovieId | TagTypes.DivX;
                    break;
                case Caps.TrackNo:
                case Caps.Genre:
                    holders |= TagTypes.Id3v1 | TagTypes.RiffInfo | TagTypes.MovieId;
                    break;
                case Caps.Year:
                    holders |= TagTypes.Id3v1 | TagTypes.RiffInfo | TagTypes.DivX;
                    break;
                case Caps.Album:
                    holders |= TagTypes.Id3v1 | TagTypes.RiffInfo;
                    break;
                case Caps.AlbumArtist:
                    holders |= TagTypes.RiffInfo;
                    break;
                case Caps.CoverArt:
                    holders |= TagTypes.FlacMetadata;
                    break;
            }
            TagTypes types;
            try
            {
                types = Tags.TagTypes;
            }
            catch (FileTagException)
            {
                return true;
            }
            return (types & holders) != TagTypes.None;
        }
        #endregion

        #region Cover pictures
        public int NumCoverArts
        {
            get { return Tags.Pictures.Length; }
        }

        public CoverArtWork getCoverArtWork(int index)
        {
            return new CoverArtWork(Tags.Pictures[index]);
        }

        /// <summary>
        /// Puts the image file (URI string) in as the picture of that type, replacing the old one.
        /// </summary>
        public bool setCoverArtWork(CoverArtWork.Types type, string imageUri)
        {
            byte[] data = CoverArtWork.loadImageData(new Uri(imageUri));
            PictureType pictureType = CoverArtWork.ToPictureType(type);
            List<IPicture> pictures = Tags.Pictures.Where(p => p.Type != pictureType).ToList();
            pictures.Insert(0, new Picture(new ByteVector(data)) { Type = pictureType, MimeType = CoverArtWork.SniffMimeType(data) });
            Tags.Pictures = pictures.ToArray();
            return true;
        }

        /// <summary>
        /// Takes over the pictures of another file (URI string); a file without a readable tag
        /// (a CD track, a type TagLib cannot read) has none.
        /// </summary>
        public void LoadAllCoverArtWorksFromFile(string fileUri)
        {
            IPicture[] pictures = new IPicture[0];
            try
            {
                using (TagLib.File other = OpenTagFile(AudioSource.ToNativePath(new Uri(fileUri))))
                {
                    pictures = other.Tag.Pictures;
                }
            }
            catch (FileTagException)
            {
            }
            Tags.Pictures = pictures;
        }

        /// <summary>
        /// Stores the corrected MIME type of pictures whose stated type did not match their data.
        /// </summary>
        public void RepairAutoCorrectedCoverArtWorks()
        {
            IPicture[] pictures = Tags.Pictures;
            foreach (IPicture picture in pictures)
            {
                string mime = CoverArtWork.SniffMimeType(picture.Data.Data);
                if (mime != null)
                {
                    picture.MimeType = mime;
                }
            }
            Tags.Pictures = pictures;
        }
        #endregion

        /// <summary>
        /// Writes the changed tags into the file.
        /// </summary>
        public virtual void Store()
        {
            if (m_file == null)
            {
                return;
            }
            try
            {
                m_file.Save();
            }
            catch (Exception ex)
            {
                if (ex is FileNotFoundException || ex is UnauthorizedAccessException)
                {
                    throw;
                }
                throw new FileTagException("The tags of '" + uri.Filename + "' could not be written: " + ex.Message, ex);
            }
        }

        public void Dispose()
        {
            if (m_file != null)
            {
                m_file.Dispose();
                m_file = null;
            }
        }
    }
}
