/*
 * Converts cover images between byte arrays, streams and WPF bitmaps, and maps image MIME types to
 * System.Drawing format GUIDs and back. Decoding goes from byteArrayToBitmap to streamToBitmap,
 * which may first read the size with System.Drawing to decide on downscaling. It then loads a
 * BitmapImage fully and returns a frozen pixel copy from createRealBitmapClone. Encoding goes from
 * a MIME type through getImageFormatGuidFromMimeType and createBitmapEncoder to bytes, and
 * getImageMimeType detects the type of existing data. Failures are logged as warnings and give
 * null, an empty array, Size.Empty or an empty string.
 */
#region USING DIRECTIVES

using System;
using System.Windows.Media.Imaging;
using System.IO;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Controls;
#endregion USING DIRECTIVES

namespace MusicStudio.Classes
{
    public static class ImageHelper
    {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        public static BitmapSource byteArrayToBitmap(this byte[] imgData, int decodePixelWidth)
        {
            if (imgData == null || imgData.Length <= 0) return null;

            BitmapSource image = null;

            try
            {
                // The stream is disposed right after decoding. This works because streamToBitmap
                // loads with BitmapCacheOption.OnLoad and returns a pixel copy that no longer
                // reads from it.
                using (MemoryStream ms = new MemoryStream(imgData))
                {
                    image = streamToBitmap(ms, decodePixelWidth);
                }
            }
            catch (Exception ex)
            {
                log.Warning("ImageHelper::byteArrayToBitmap -> Exception:\n" + ex.ToString());
            }
            return image;
        }

        public static BitmapSource streamToBitmap(Stream stream, int decodePixelWidth)
        {
            // stream.Length is read, so the stream must support seeking. A null or empty stream
            // gives null.
            if (stream == null || stream.Length <= 0) return null;

            int imgWidth = -1;

            if (decodePixelWidth > 0)
            {
                // After a successful read, tryGetSizeOfImageInStream rewinds the stream, so the
                // BitmapImage below starts at the beginning. A failed size read gives width 0.
                imgWidth = tryGetSizeOfImageInStream(stream).Width;
            }

            BitmapImage image = null;
            try
            {
                image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole image during EndInit, so the stream is not needed
                // afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;

                if (decodePixelWidth > 0)
                {
                    // This only shrinks, never enlarges: an original of 1200 px with
                    // decodePixelWidth 300 decodes at 300 px, while a 200 px original stays 200
                    // px. An unknown width (0) also decodes at 300 px.
                    if (imgWidth <= 0 || imgWidth > decodePixelWidth)
                    {
                        image.DecodePixelWidth = decodePixelWidth;
                    }
                }

                image.EndInit();
            }
            catch (Exception ex)
            {
                log.Warning("ImageHelper::streamToBitmap -> Exception:\n" + ex.ToString());
                image = null;
            }

            if (image == null) return null;

            // A frozen bitmap can be read from other threads. The caller gets the clone, not this
            // BitmapImage.
            if (image != null && image.CanFreeze && !image.IsFrozen)
            {
                image.Freeze();
            }
            return createRealBitmapClone(image);
        }


        /// <summary>
        /// Copies the pixels of source into a new WriteableBitmap with the same size, DPI, pixel
        /// format and palette, then freezes it, so the result shares no decoder or stream with
        /// source. Returns null on null input or on any failure.
        /// </summary>
        public static BitmapSource createRealBitmapClone(BitmapSource source)
        {
            if (source == null) return null;

            try
            {
                // Example: width 100 at 32 bpp gives a stride of 400 bytes. With formats below 8
                // bpp, each row is rounded up to whole bytes.
                int stride = (source.PixelWidth * source.Format.BitsPerPixel + 7) / 8;
                // The buffer holds one stride per row: 100 x 50 pixels at 32 bpp need 400 * 50 =
                // 20000 bytes.
                byte[] bits = new byte[stride * source.PixelHeight];
                source.CopyPixels(bits, stride, 0);

                WriteableBitmap clonedCoverArt = new WriteableBitmap(source.PixelWidth, source.PixelHeight, source.DpiX, source.DpiY, source.Format, source.Palette);
                clonedCoverArt.WritePixels(new Int32Rect(0, 0, source.PixelWidth, source.PixelHeight), bits, stride, 0);
                if (clonedCoverArt.CanFreeze)
                    clonedCoverArt.Freeze();
                return clonedCoverArt;
            }
            catch (Exception ex)
            {
                log.Warning("ImageHelper::createRealBitmapClone -> Exception:\n" + ex.ToString());
            }
            return null;
        }

        public static System.Drawing.Size tryGetSizeOfImageInByteArray(byte[] imgData)
        {
            // An empty array gives Size.Empty, and so does data the stream overload cannot read.
            if (imgData.Length <= 0) return System.Drawing.Size.Empty;

            System.Drawing.Size size = System.Drawing.Size.Empty;
            try
            {
                using (MemoryStream ms = new MemoryStream(imgData))
                {
                    size = tryGetSizeOfImageInStream(ms);
                }
            } 
            catch (Exception ex)
            {
                log.Warning("ImageHelper::tryGetSizeOfImageInByteArray -> Exception:\n" + ex.ToString());
                size = System.Drawing.Size.Empty;
            }

            return size;
        }

        public static System.Drawing.Size tryGetSizeOfImageInStream(Stream stream)
        {
            if (stream == null || stream.Length <= 0L) return System.Drawing.Size.Empty;

            System.Drawing.Size size = System.Drawing.Size.Empty;
            try
            {
                // The image is opened without embedded color management and without full
                // validation of the image data; only its width and height are used.
                System.Drawing.Image img = System.Drawing.Image.FromStream(stream, false, false);
                if (img != null)
                {
                    size.Width = img.Width;
                    size.Height = img.Height;
                    img.Dispose();
                }
                // Reset stream
                stream.Seek(0, SeekOrigin.Begin);
                img = null;
            }
            catch (Exception ex)
            {
                // On an exception the stream is not rewound, and Size.Empty (0 x 0) is returned.
                log.Warning("ImageHelper::tryGetWidthOfImageInStream -> Exception:\n" + ex.ToString());
                size = System.Drawing.Size.Empty;
            }
            return size;
        }

        /// <summary>
        /// An unmapped MIME type gives Guid.Empty, for which the GUID overload logs a warning and
        /// returns an empty array.
        /// </summary>
        public static byte[] bitmapToByteArray(BitmapSource image, string mimeType)
        {
            if (image == null || mimeType == null || mimeType.Length <= 0) {
                log.Warning("ImageHelper::bitmapToByteArray -> No image or mimetype");
                return new byte[0];
            }

            Guid imageFormat = getImageFormatGuidFromMimeType(mimeType);
            return bitmapToByteArray(image, imageFormat);
        }

        /// <summary>
        /// Only JPEG, PNG and BMP have encoders here. GIF, TIFF, icon and other GUIDs give null, so
        /// bitmapToByteArray returns an empty array, e.g. for "image/gif".
        /// </summary>
        public static BitmapEncoder createBitmapEncoder(Guid imageFormat)
        {
            if (imageFormat.Equals(System.Drawing.Imaging.ImageFormat.Jpeg.Guid))
                return new JpegBitmapEncoder();
            else

            if (imageFormat.Equals(System.Drawing.Imaging.ImageFormat.Png.Guid))
                return new PngBitmapEncoder();
            else

            if (imageFormat.Equals(System.Drawing.Imaging.ImageFormat.Bmp.Guid))
                return new BmpBitmapEncoder();

            return null;
        }

        /// <summary>
        /// Encodes the image as a single frame. Any failure, or a format without an encoder, yields
        /// an empty array, never null.
        /// </summary>
        public static byte[] bitmapToByteArray(BitmapSource image, Guid imgTypeGuid)
        {
            if (image == null || imgTypeGuid == Guid.Empty)
            {
                log.Warning("ImageHelper::bitmapToByteArray -> No image or encoding type");
                return new byte[0];
            }

            byte[] imgData = new byte[0];

            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    BitmapEncoder encoder = createBitmapEncoder (imgTypeGuid);

                    if (encoder != null)
                    {
                        encoder.Frames.Add(BitmapFrame.Create(image));
                        encoder.Save(ms);
                        imgData = ms.ToArray();
                    }
                }
                if (imgData == null) imgData = new byte[0];
            }
            catch (Exception ex)
            {
                log.Warning("ImageHelper::bitmapToByteArray -> Exception:\n" + ex.ToString());
                imgData = new byte[0];
            }
            
            // WHATEVER!!! maybe cleanup all System.Drawing.Image here
            GC.Collect();
            // The forced collection and finalizer wait run after every call, including failed
            // ones, and block the calling thread until pending finalizers have run.
            GC.WaitForPendingFinalizers();
            return imgData;
        }

        /// <summary>
        /// Lowercases the type, requires the "image/" prefix, then matches on the subtype suffix.
        /// "IMAGE/PNG" gives the PNG GUID, while "image/jpg", "image/x-icon" or "text/png" give
        /// Guid.Empty.
        /// </summary>
        public static Guid getImageFormatGuidFromMimeType(this string sMimeType)
        {
            if (sMimeType == null || sMimeType.Length <= 0)
            {
                log.Warning("ImageHelper::getImageFormatGuidFromMimeType -> No mimetype");
                return Guid.Empty;
            }
            sMimeType = sMimeType.ToLower();
            if (!sMimeType.StartsWith("image/"))
            {
                return Guid.Empty;
            }

            Guid imgGuid = Guid.Empty;

            if (sMimeType.EndsWith("/png"))
            {
                imgGuid = System.Drawing.Imaging.ImageFormat.Png.Guid;
            }
            else
                if (sMimeType.EndsWith("/jpeg"))
                {
                    imgGuid = System.Drawing.Imaging.ImageFormat.Jpeg.Guid;
                }
                else
                    if (sMimeType.EndsWith("/gif"))
                    {
                        imgGuid = System.Drawing.Imaging.ImageFormat.Gif.Guid;
                    }
                    else
                        if (sMimeType.EndsWith("/bmp"))
                        {
                            imgGuid = System.Drawing.Imaging.ImageFormat.Bmp.Guid;
                        }
                        else
                            if (sMimeType.EndsWith("/x-emf"))
                            {
                                imgGuid = System.Drawing.Imaging.ImageFormat.Emf.Guid;
                            }
                            else
                                if (sMimeType.EndsWith("/ico"))
                                {
                                    imgGuid = System.Drawing.Imaging.ImageFormat.Icon.Guid;
                                }
                                else
                                    if (sMimeType.EndsWith("/tiff"))
                                    {
                                        imgGuid = System.Drawing.Imaging.ImageFormat.Tiff.Guid;
                                    }
                                    else
                                        if (sMimeType.EndsWith("/wmf"))
                                        {
                                            imgGuid = System.Drawing.Imaging.ImageFormat.Wmf.Guid;
                                        }

            return imgGuid;
        }


        /// <summary>
        /// Maps a GUID back to a MIME type. Exif and Jpeg both give "image/jpeg", and MemoryBmp and
        /// Bmp both give "image/bmp", so those GUIDs do not round-trip. Unknown GUIDs give "".
        /// </summary>
        public static string getMimeTypeFromImageFormatGuid(Guid imgGuid)
        {
            if (imgGuid == Guid.Empty) return "";
            string sType = "";
            if (imgGuid == System.Drawing.Imaging.ImageFormat.Png.Guid)
                sType = "image/png";
            else
                if (imgGuid == System.Drawing.Imaging.ImageFormat.Bmp.Guid)
                    sType = "image/bmp";
                else
                    if (imgGuid == System.Drawing.Imaging.ImageFormat.Emf.Guid)
                        sType = "image/x-emf";
                    else
                        if (imgGuid == System.Drawing.Imaging.ImageFormat.Exif.Guid)
                            sType = "image/jpeg";
                        else
                            if (imgGuid == System.Drawing.Imaging.ImageFormat.Gif.Guid)
                                sType = "image/gif";
                            else
                                if (imgGuid == System.Drawing.Imaging.ImageFormat.Icon.Guid)
                                    sType = "image/ico";
                                else
                                    if (imgGuid == System.Drawing.Imaging.ImageFormat.Jpeg.Guid)
                                        sType = "image/jpeg";
                                    else
                                        if (imgGuid == System.Drawing.Imaging.ImageFormat.MemoryBmp.Guid)
                                            sType = "image/bmp";
                                        else
                                            if (imgGuid == System.Drawing.Imaging.ImageFormat.Tiff.Guid)
                                                sType = "image/tiff";
                                            else
                                                if (imgGuid == System.Drawing.Imaging.ImageFormat.Wmf.Guid)
                                                    sType = "image/wmf";
            return sType;
        }

        /// <summary>
        /// The data is wrapped in a MemoryStream for the stream overload. An empty array makes
        /// decoding fail there, which yields "".
        /// </summary>
        public static string getImageMimeType(byte[] imageData) {
            if (imageData == null) {
                log.Warning( "TrackCoverArtWork::getImageMimeType -> No image data" );
                return "";
            }
            string imageType = "";
            using (MemoryStream ms = new MemoryStream(imageData)) {
                imageType = getImageMimeType(ms);
            }

            // WHATEVER!!! maybe cleanup all System.Drawing.Image here
            GC.Collect();
            GC.WaitForPendingFinalizers();
            return imageType;
        }

        /// <summary>
        /// Decodes the image with System.Drawing and maps its RawFormat GUID; any exception gives
        /// "". An empty result is logged with the GUID found. The stream position is not reset
        /// afterwards.
        /// </summary>
        public static string getImageMimeType(Stream imageStream) {
            string imageType = "";
            System.Guid imgGuid = System.Guid.Empty;
            try {
                using (System.Drawing.Image img = System.Drawing.Image.FromStream(imageStream)) {
                    imgGuid = img.RawFormat.Guid;

                }
                // WHATEVER!!! maybe cleanup all System.Drawing.Image here
                GC.Collect();
                GC.WaitForPendingFinalizers();
                if (imgGuid != System.Guid.Empty)
                    imageType = getMimeTypeFromImageFormatGuid(imgGuid);
            } catch {
                imageType = "";
            } 
            if (imageType.Length <= 0) {
                log.Warning( "ImageHelper::getImageMimeType -> No valid mime type (Guid: " + imgGuid.ToString() +")");
            }
            return imageType;
        }
    } // public static class ImageHelper
}
