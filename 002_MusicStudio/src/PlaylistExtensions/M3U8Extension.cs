/*
 * Playlist entry for UTF-8 M3U files: the base constructor looks up the association for .m3u8,
 * then name, ID and extension are set, with absolute paths.
 */
using System.Windows.Forms;
using MusicStudio.Interfaces;

namespace MusicStudio.PlaylistExtensions
{
    public class M3U8Extension : BaseExtensions
    {
        #region "construction/destruction"
        /// <summary>
        /// The base constructor runs before this body, so the values set here are not available
        /// during the association lookup.
        /// </summary>
        public M3U8Extension()
            : base(".m3u8")
        {
            IsRelativePath = false;

            Name = "M3U (International UTF-8)";
            ID = "m3u8";
            FileExtension = ".m3u8";

        }
        #endregion
    }
}
