/*
 * Playlist entry for WPL files: the base constructor looks up the .wpl association, then name, ID
 * and extension are set, with absolute paths.
 */
using System.Windows.Forms;
using MusicStudio.Interfaces;

namespace MusicStudio.PlaylistExtensions
{
    public class WPLExtension : BaseExtensions
    {
        #region "construction/destruction"
        public WPLExtension()
            : base(".wpl")
        {
            IsRelativePath = false;

            Name = "WPL";
            ID = "wpl";
            FileExtension = ".wpl";
        }
        #endregion
    }
}
