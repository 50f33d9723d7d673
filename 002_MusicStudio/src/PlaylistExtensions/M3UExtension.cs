/*
 * Playlist entry for plain M3U files: the base constructor looks up the .m3u association, then
 * name, ID and extension are set, with absolute paths.
 */
using System.Windows.Forms;
using MusicStudio.Interfaces;

namespace MusicStudio.PlaylistExtensions
{
    public class M3UExtension : BaseExtensions
    {
        #region "construction/destruction"
        public M3UExtension()
            : base(".m3u")
        {
            // Each playlist class shown sets IsRelativePath to false, so absolute paths are used
            // for this format too.
            IsRelativePath = false;
            
            Name = "M3U";
            ID = "m3u";
            FileExtension = ".m3u";
           
        }
        #endregion
    }
}
