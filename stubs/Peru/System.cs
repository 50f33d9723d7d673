// Replacement for the maker's base framework (Peru): file and folder operations on URIs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;

namespace Peru
{
    /// <summary>
    /// File system operations on "file:" URIs (see <see cref="Pathes"/>), done on the real files.
    /// </summary>
    public static class System
    {
        #region Types

        /// <summary>
        /// Reports copy progress in bytes; returning false stops the copy.
        /// </summary>
        public delegate bool CopyFileProgressCallback(long position, long max);

        /// <summary>
        /// Purposes of the folders a user picks.
        /// </summary>
        public enum UserFilesFolderTypes
        {
            Output
        }

        #endregion

        #region Fields

        private const string InvalidPathChars = "<>:\"|?*";
        private static readonly List<string> m_createdTempFiles = new List<string>();

        #endregion

        #region Files and folders

        /// <summary>True when the URI names an existing file.</summary>
        public static bool FileExists(Uri uri)
        {
            return File.Exists(Pathes.UriToNativePath(uri));
        }

        /// <summary>True when the URI names an existing folder.</summary>
        public static bool FolderExists(Uri uri)
        {
            return Directory.Exists(Pathes.UriToNativePath(uri));
        }

        /// <summary>Deletes a file.</summary>
        public static void DeleteFile(Uri uri)
        {
            File.Delete(Pathes.UriToNativePath(uri));
        }

        /// <summary>Deletes a folder with everything in it.</summary>
        public static void DeleteNonEmptyFolder(Uri uri)
        {
            Directory.Delete(Pathes.UriToNativePath(uri), true);
        }

        /// <summary>
        /// Moves a file to the recycle bin on Windows; other systems have none, so it is deleted.
        /// </summary>
        public static void DeleteFileToRecycleBin(Uri uri)
        {
            string path = Pathes.UriToNativePath(uri);
            if (OperatingSystem.IsWindows())
                FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            else
                File.Delete(path);
        }

        /// <summary>
        /// Creates a folder and any missing parents; with failIfExists an existing folder throws.
        /// </summary>
        public static void CreateFolder(Uri uri, bool failIfExists)
        {
            string path = Pathes.UriToNativePath(uri);
            if (failIfExists && Directory.Exists(path))
                throw new IOException("Folder exists: " + path);
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Moves a file. Within one volume it is renamed; across volumes it is copied in 1 MB
        /// steps, reporting each to the callback, and the source is deleted at the end. Returns
        /// false when the callback stopped the copy (the partial target is then removed).
        /// </summary>
        public static bool MoveFile(Uri source, Uri target, bool overwrite, CopyFileProgressCallback callback = null)
        {
            string from = Pathes.UriToNativePath(source);
            string to = Pathes.UriToNativePath(target);
            long size = new FileInfo(from).Length;
            if (Path.GetPathRoot(Path.GetFullPath(from)) == Path.GetPathRoot(Path.GetFullPath(to)))
            {
                File.Move(from, to, overwrite);
                if (callback != null)
                    callback(size, size);
                return true;
            }

            bool stopped = false;
            using (FileStream input = File.OpenRead(from))
            using (FileStream output = new FileStream(to, overwrite ? FileMode.Create : FileMode.CreateNew))
            {
                byte[] buffer = new byte[1 << 20];
                long position = 0;
                int count;
                while (!stopped && (count = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, count);
                    position += count;
                    stopped = callback != null && !callback(position, size);
                }
            }
            File.Delete(stopped ? to : from);
            return !stopped;
        }

        /// <summary>The size of a file in bytes.</summary>
        public static long GetFileSize(Uri uri)
        {
            return new FileInfo(Pathes.UriToNativePath(uri)).Length;
        }

        /// <summary>
        /// Maps a file below one root folder to the same place below another; a relative file URI
        /// is placed below the destination.
        /// </summary>
        public static Uri ConvertUriFromSourceToDestinationFolder(Uri file, Uri sourceFolder, Uri destinationFolder)
        {
            Uri relative = new Uri(file.ToString());
            relative.MakeRelative(sourceFolder);
            return new Uri(destinationFolder, relative);
        }

        #endregion

        #region Temp files

        /// <summary>
        /// Creates an empty file "&lt;prefix&gt;&lt;random&gt;&lt;ext&gt;" in the temp folder and
        /// remembers it for <see cref="DeleteAllCreatedTempFiles"/>. ext includes its dot.
        /// </summary>
        public static Uri CreateTempFile(string prefix, string ext)
        {
            string path = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N").Substring(0, 12) + ext);
            File.Create(path).Dispose();
            lock (m_createdTempFiles)
                m_createdTempFiles.Add(path);
            return Pathes.NativePathToUri(path);
        }

        /// <summary>
        /// Creates the folder "&lt;temp&gt;/&lt;appName&gt;/&lt;prefix&gt;-&lt;random&gt;/" and returns its folder URI.
        /// </summary>
        public static Uri CreateTempFolder(string appName, string prefix)
        {
            string path = Path.Combine(Path.GetTempPath(), appName, prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 12));
            Directory.CreateDirectory(path);
            return Pathes.NativePathToUri(path + Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Deletes every file made by <see cref="CreateTempFile"/> that still exists; a file still
        /// in use is left behind.
        /// </summary>
        public static void DeleteAllCreatedTempFiles()
        {
            lock (m_createdTempFiles)
            {
                foreach (string path in m_createdTempFiles)
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch (IOException)
                    {
                    }
                }
                m_createdTempFiles.Clear();
            }
        }

        #endregion

        #region Names and system

        /// <summary>
        /// Replaces the characters Windows forbids in a path (control characters and &lt;&gt;:"|?*;
        /// separators stay) with repl. keepDrive keeps the colon of a leading "X:".
        /// </summary>
        public static string FixInvalidCharsInPath(string path, string repl, bool keepDrive)
        {
            int start = keepDrive && path.Length >= 2 && path[1] == ':' ? 2 : 0;
            return path.Substring(0, start) + Replace(path.Substring(start), repl, InvalidPathChars);
        }

        /// <summary>
        /// Replaces the characters Windows forbids in a file name (those of a path plus '\' and '/')
        /// with repl.
        /// </summary>
        public static string FixInvalidCharsInFilename(string filename, string repl)
        {
            return Replace(filename, repl, InvalidPathChars + "\\/");
        }

        /// <summary>True on Windows XP.</summary>
        public static bool IsWinXP()
        {
            return OperatingSystem.IsWindows() && Environment.OSVersion.Version.Major == 5;
        }

        private static string Replace(string text, string repl, string invalid)
        {
            StringBuilder result = new StringBuilder();
            foreach (char c in text)
            {
                if (c < ' ' || invalid.IndexOf(c) >= 0)
                    result.Append(repl);
                else
                    result.Append(c);
            }
            return result.ToString();
        }

        #endregion
    }
}
