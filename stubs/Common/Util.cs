// Replacement for the maker's Common library: the background worker with user data and small utilities.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Common
{
    /// <summary>
    /// A background worker carrying a caller's object.
    /// </summary>
    public class AshBackgroundWorker : BackgroundWorker
    {
        /// <summary>
        /// Any data the caller keeps with the worker.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object UserData { get; set; }
    }

    /// <summary>
    /// Small helpers.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// The file name of <paramref name="uri"/> without quote characters.
        /// </summary>
        public static string GetFilenameFromUriWithoutQuotes(Peru.Uri uri)
        {
            return uri.Filename.Replace("\"", string.Empty);
        }

        /// <summary>
        /// Loads an icon named by a <c>winresicon:</c> URI, whose path is "&lt;exe or dll&gt;,&lt;icon index&gt;";
        /// null when the file has no such icon.
        /// </summary>
        public static BitmapSource LoadIcon(Peru.Uri uri, System.Drawing.Size size)
        {
            string path = uri.Path;
            int comma = path.LastIndexOf(',');
            int index = int.Parse(path.Substring(comma + 1));
            path = path.Substring(0, comma);
            // "/C:/..." names a drive path.
            if (path.Length > 2 && path[0] == '/' && path[2] == ':')
                path = path.Substring(1);

            using (Icon icon = Icon.ExtractIcon(path, index, Math.Max(size.Width, size.Height)))
            {
                if (icon == null)
                    return null;
                BitmapSource source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(size.Width, size.Height));
                source.Freeze();
                return source;
            }
        }
    }
}
