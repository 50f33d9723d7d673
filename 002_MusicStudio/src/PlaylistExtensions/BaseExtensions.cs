/*
 * A playlist format entry that looks up, by file extension, the application associated with that
 * extension, and loads that application's name, the type's display name and a 32 by 32 icon.
 * Subclasses pass their extension to this constructor and then set Name, ID, FileExtension and
 * IsRelativePath themselves, since the base constructor leaves those unset.
 */
using System;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Forms;
using MusicStudio.Interfaces;

namespace MusicStudio.PlaylistExtensions
{
    public class BaseExtensions : IExtension
    {
        #region "public properties"
        public string Name { get; set; }
        public string ID { get; set; }
        public string FileExtension { get; set; }
        public string ApplicationName { get; set; }
        public string DisplayName { get; set; }
        public BitmapSource ApplicationIcon { get; set; }
        public bool IsRelativePath { get; set; }
        #endregion

        #region "construction/destruction"
        /// <summary>
        /// Looks up the application associated with the file extension and loads its icon.
        /// </summary>
        public BaseExtensions(string fileExtension)
        {
            // With no file type for the extension, the application fields are set to empty strings
            // and a null icon, and the constructor returns early.
            Peru.FileType fileType = Peru.FileTypesManager.GetFileTypeFromExtension(fileExtension);
            if (fileType == null)
            {
                ApplicationName = string.Empty;
                DisplayName = string.Empty;
                ApplicationIcon = null;

                return;
            }

            Peru.Uri uri = fileType.AssociatedApplicationUri;
            if (uri != null)
            {
                // The comparison is case-insensitive through ToLower; an association with
                // openwith.exe or shell32.dll counts as no application, which leads to the
                // empty-field branch below.
                if (uri.Filename.ToLower() == "openwith.exe" || uri.Filename.ToLower() == "shell32.dll")
                {
                    uri = null;
                }
            }

            if (uri != null && uri.IsEmpty == false)
            {
                ApplicationName = fileType.AssociatedApplicationName;
                DisplayName = fileType.DisplayName;

                // Builds a winresicon URI from the application path plus ",0", which selects icon
                // index 0 of that file, for example app.exe,0.
                Peru.Uri iconUri = new Peru.Uri("winresicon", uri.Path + ",0", null, null, null, null, null);

                // The icon is requested at 32 by 32 pixels; whatever LoadIcon returns is stored as
                // the icon.
                ApplicationIcon = Common.Util.LoadIcon(iconUri, new System.Drawing.Size(32, 32));
            }
            else
            {
                ApplicationName = string.Empty;
                DisplayName = string.Empty;
                ApplicationIcon = null;
            }


            // fileType is disposed once its values are read; the early-return path above has
            // nothing to dispose.
            if (fileType != null)
                fileType.Dispose();
            fileType = null;
        }
        #endregion
    }
}
