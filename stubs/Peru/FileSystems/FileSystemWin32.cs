// Replacement for the maker's base framework (Peru.FileSystems): the local file system.
using System;
using System.IO;

namespace Peru.FileSystems
{
    /// <summary>
    /// Resolves shell locations into files. A "shellid:" URI names a special folder by its
    /// Environment.SpecialFolder name, e.g. "shellid:MyMusic" or "shellid:Desktop".
    /// </summary>
    public class FileSystemWin32 : IDisposable
    {
        /// <summary>
        /// The "file:" URI of a "shellid:" or "file:" URI; null when there is no such folder.
        /// </summary>
        public Uri ToFileUri(Uri uri)
        {
            if (uri.Scheme == "file")
                return new Uri(uri.ToString());
            if (uri.Scheme != "shellid" || !Enum.TryParse(uri.Path.Trim('/'), true, out Environment.SpecialFolder folder))
                return null;
            string path = Environment.GetFolderPath(folder);
            return path.Length == 0 ? null : Pathes.NativePathToUri(path + Path.DirectorySeparatorChar);
        }

        /// <summary>Nothing to release.</summary>
        public void Dispose()
        {
        }
    }
}
