/*
 * Playlist entry for XSPF files: the base constructor looks up the .xspf association, then name,
 * ID and extension are set, with absolute paths.
 */
using System.Windows.Forms;
using MusicStudio.Interfaces;

namespace MusicStudio.PlaylistExtensions
{
    public class XSPFExtension : BaseExtensions
    {
        #region "construction/destruction"
        public XSPFExtension()
            : base(".xspf")
        {
            IsRelativePath = false;

            Name = "XSPF";
            ID = "xspf";
            // FileExtension repeats the string passed to the base constructor, so the two must be
            // changed together.
            FileExtension = ".xspf";
           
        }
        #endregion
    }
}
