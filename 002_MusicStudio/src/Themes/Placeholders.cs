using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MusicStudio.Themes
{
    /// <summary>
    /// Blank images for resource keys that are read as <see cref="BitmapSource"/>.
    /// </summary>
    public static class Placeholders
    {
        #region Properties
        /// <summary>
        /// A frozen, transparent 1x1 bitmap.
        /// </summary>
        public static readonly BitmapSource BlankBitmap = CreateBlankBitmap();
        #endregion

        #region Utilities
        private static BitmapSource CreateBlankBitmap()
        {
            BitmapSource bitmap = BitmapSource.Create(1, 1, 96, 96, PixelFormats.Bgra32, null, new byte[4], 4);
            bitmap.Freeze();
            return bitmap;
        }
        #endregion
    }
}
