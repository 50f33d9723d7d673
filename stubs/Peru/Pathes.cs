// Replacement for the maker's base framework (Peru): conversion between native paths and URIs.
using System.IO;

namespace Peru
{
    /// <summary>
    /// Native path helpers. Both '\' and '/' separate folders in a native path, so Windows paths
    /// convert alike on every system: "C:\a\b.mp3" is "file:/C:/a/b.mp3", "\\server\share\a" is
    /// "file://server/share/a", "/home/x/a.mp3" is "file:/home/x/a.mp3"; a relative path such as
    /// "Artist\Album\" gives the relative URI "Artist/Album/".
    /// </summary>
    public static class Pathes
    {
        /// <summary>
        /// Converts a native path into a "file:" URI (a relative URI for a relative path); a
        /// trailing separator keeps it a folder.
        /// </summary>
        public static Uri NativePathToUri(string path)
        {
            string p = path.Replace('\\', '/');
            if (p.Length >= 2 && p[1] == ':' && char.IsAsciiLetter(p[0]))
                p = "/" + p;
            else if (!p.StartsWith("/"))
                return new Uri("", p, "", "");
            return new Uri("file", p, "", "");
        }

        /// <summary>
        /// Converts a "file:" or relative URI into a native path: drive and UNC paths get '\'
        /// everywhere, other paths the system's separator. Null for other schemes.
        /// </summary>
        public static string UriToNativePath(Uri uri)
        {
            if (!uri.IsRelative && uri.Scheme != "file")
                return null;
            string p = uri.Path;
            if (p.Length >= 3 && p[0] == '/' && p[2] == ':' && char.IsAsciiLetter(p[1]))
                return p.Substring(1).Replace('/', '\\');
            if (p.StartsWith("//") || Path.DirectorySeparatorChar == '\\')
                return p.Replace('/', '\\');
            return p;
        }

        /// <summary>
        /// The file name without its extension.
        /// </summary>
        public static string GetFileNameWithoutExtension(Uri uri)
        {
            string name = uri.Filename;
            return name.Substring(0, name.Length - uri.FileExtension.Length);
        }

        /// <summary>
        /// The file extension with its dot, "" if none.
        /// </summary>
        public static string GetFileExtension(Uri uri)
        {
            return uri.FileExtension;
        }

        /// <summary>
        /// The folder holding the file or folder (see <see cref="Uri.ParentFolderURI"/>).
        /// </summary>
        public static Uri GetParentFolderUri(Uri uri)
        {
            return uri.ParentFolderURI;
        }
    }
}
