/*
 * Playlist entry for PLS files: the base constructor looks up the .pls association, then name, ID
 * and extension are set, with absolute paths.
 */
using System.Windows.Forms;
using MusicStudio.Interfaces;

namespace MusicStudio.PlaylistExtensions
{
    public class PLSExtension : BaseExtensions
    {
        #region "construction/destruction"
        public PLSExtension()
            : base(".pls")
        {
            IsRelativePath = false;

            Name = "PLS";
            ID = "pls";
            FileExtension = ".pls";

        }
        #endregion
    }
}
