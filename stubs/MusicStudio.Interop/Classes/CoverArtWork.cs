// Replacement for the audio engine's cover pictures: a picture of a file's tags (TagLibSharp) and
// image file helpers.
using System;
using TagLib;
using Uri = Peru.Uri;

namespace MusicStudio.Interop.Classes
{
    /// <summary>
    /// One picture of a file's tags.
    /// </summary>
    public class CoverArtWork : IDisposable
    {
        /// <summary>
        /// Picture kinds the program handles; every other kind is UNDEFINED.
        /// </summary>
        public enum Types
        {
            UNDEFINED,
            FrontCover
        }

        internal CoverArtWork(IPicture picture)
        {
            Type = picture.Type == PictureType.FrontCover ? Types.FrontCover : Types.UNDEFINED;
            Data = picture.Data.Data;
            string mime = SniffMimeType(Data);
            WasCorrected = mime != null && mime != picture.MimeType;
            MimeType = mime ?? picture.MimeType;
        }

        #region Properties
        public Types Type { get; private set; }

        public string MimeType { get; private set; }

        public byte[] Data { get; private set; }

        /// <summary>
        /// True when the stated MIME type did not match the image data and was corrected.
        /// </summary>
        public bool WasCorrected { get; private set; }
        #endregion

        #region Static helpers
        /// <summary>
        /// MIME type of an image file, from its first bytes.
        /// </summary>
        public static string getImageMimeType(Uri imageUri)
        {
            return SniffMimeType(loadImageData(imageUri));
        }

        public static byte[] loadImageData(Uri imageUri)
        {
            return System.IO.File.ReadAllBytes(AudioSource.ToNativePath(imageUri));
        }

        /// <summary>
        /// JPEG, PNG, GIF or BMP from the first bytes; null for anything else.
        /// </summary>
        internal static string SniffMimeType(byte[] data)
        {
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                return "image/jpeg";
            }
            if (data.Length >= 4 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                return "image/png";
            }
            if (data.Length >= 4 && data[0] == 'G' && data[1] == 'I' && data[2] == 'F')
            {
                return "image/gif";
            }
            if (data.Length >= 2 && data[0] == 'B' && data[1] == 'M')
            {
                return "image/bmp";
            }
            return null;
        }

        internal static PictureType ToPictureType(Types type)
        {
            return type == Types.FrontCover ? PictureType.FrontCover : PictureType.Other;
        }
        #endregion

        public void Dispose()
        {
        }
    }
}
