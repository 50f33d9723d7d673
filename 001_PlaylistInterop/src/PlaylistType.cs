/*
 * Wraps one native playlist file type, so callers can load, save and query playlists through that
 * type rather than through the static PlaylistFactory calls. The constructor reads the type's
 * extensions once and caches them in m_extensions, which Extensions returns as a fresh array.
 * DisplayName and IsExtensionSupported query the library on each use. The Uri overloads of
 * LoadPlaylist and SavePlaylist check their arguments and then forward to the string overloads,
 * which pass this type's handle to the native call.
 */
using System;
using Playlist.Interop;
using System.Collections.Generic;
using Peru;
using System.Runtime.InteropServices;

namespace Playlist.Interop
{
    /// <summary>
    /// Represents a type of supported playlist.
    /// </summary>
    public class PlaylistType : BaseObject
    {
        private const string DllName = "playlist_shared.dll";

        #region External Calls
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr playlist_shared_PlaylistFileType_loadPlaylist(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string uri);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern int playlist_shared_PlaylistFileType_savePlaylist(IntPtr instance, IntPtr playlistInstance, [MarshalAs(UnmanagedType.LPWStr)] string uri);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern int playlist_shared_PlaylistFileType_isExtensionSupported(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string extension);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr playlist_shared_PlaylistFileType_getDisplayName(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern int playlist_shared_PlaylistFileType_getExtensionsCount(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr playlist_shared_PlaylistFileType_getExtensionAt(IntPtr instance, int index);
        #endregion

        /// <summary>
        /// Extension strings cached at construction and not changed afterwards; the list stays
        /// empty when the handle is zero or the library reports no extensions.
        /// </summary>
        private List<string> m_extensions = new List<string>();

        public PlaylistType(IntPtr instance)
            : base(instance)
        {
            // A zero handle leaves the cache empty rather than calling the library with it.
            if (instance == IntPtr.Zero)
            {
                return;
            }
            int extCount = playlist_shared_PlaylistFileType_getExtensionsCount(instance);
            if (extCount <= 0)
            {
                return;
            }
            // Entries whose pointer is zero are skipped, so the cache can be shorter than the
            // count. For example, with a count of 3 and a zero pointer at index 1, the cache holds
            // the strings from indexes 0 and 2 at positions 0 and 1.
            for (int i = 0; i < extCount; i++)
            {
                IntPtr pExtension = playlist_shared_PlaylistFileType_getExtensionAt(instance, i);
                if (pExtension == IntPtr.Zero)
                {
                    continue;
                }
                // The wrapper is disposed once its text has been copied into the list.
                using (Peru.String str = new Peru.String(pExtension))
                {
                    m_extensions.Add(str.ToString());
                }
            }
        }


        /// <summary>
        /// Loads the playlist.
        /// </summary>
        /// <param name="uri">The URI of the playlist.</param>
        public PlaylistFile LoadPlaylist(Peru.Uri uri)
        {
            if (uri == null || uri.IsEmpty)
            {
                return null;
            }

            return LoadPlaylist(uri.ToString());
        }

        /// <summary>
        /// Loads the playlist.
        /// </summary>
        /// <param name="uri">The URI of the playlist.</param>
        public PlaylistFile LoadPlaylist(string uri)
        {
            if (uri == null || uri.Length < 1)
            {
                return null;
            }
            // This type's own handle goes to the library along with the text; a zero result gives
            // null instead of a PlaylistFile.
            IntPtr playlistInstance = playlist_shared_PlaylistFileType_loadPlaylist(this.instance, uri);
            if (playlistInstance == IntPtr.Zero)
            {
                return null;
            }
            return new PlaylistFile(playlistInstance);
        }

        /// <summary>
        /// Saves the playlist to file.
        /// </summary>
        /// <param name="playlist">The playlist.</param>
        /// <param name="uri">The URI where to save the file.</param>
        public bool SavePlaylist(PlaylistFile playlist, Peru.Uri uri)
        {
            // An empty playlist is never saved: ItemCount queries the library, and a count of zero
            // or less returns false before any write.
            if (playlist == null || playlist.Instance == IntPtr.Zero || playlist.ItemCount <= 0 ||
                uri == null || uri.IsEmpty)
            {
                return false;
            }
            return SavePlaylist(playlist, uri.ToString());
        }

        /// <summary>
        /// Saves the playlist to file.
        /// </summary>
        /// <param name="playlist">The playlist.</param>
        /// <param name="uri">The URI where to save the file.</param>
        public bool SavePlaylist(PlaylistFile playlist, string uri)
        {
            // The checks repeat because this overload can be called directly; when it is reached
            // from the Uri overload, ItemCount is queried a second time.
            if (playlist == null || playlist.Instance == IntPtr.Zero || playlist.ItemCount <= 0 ||
                uri == null || uri.Length < 1)
            {
                return false;
            }
            // Only a native result of 1 counts as saved.
            int ret = playlist_shared_PlaylistFileType_savePlaylist(instance, playlist.Instance, uri);
            return ret == 1;
        }

        /// <summary>
        /// Indicates if a specified extension is supported.
        /// </summary>
        /// <param name="ext">The extension.</param>
        public bool IsExtensionSupported(string ext)
        {
            if (ext == null || ext.Length < 1)
            {
                return false;
            }
            // The library is asked each time instead of the cached extension list, so the answer
            // does not depend on m_extensions.
            int ret = playlist_shared_PlaylistFileType_isExtensionSupported(instance, ext);
            if (ret == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                IntPtr pString = playlist_shared_PlaylistFileType_getDisplayName(instance);
                if (pString == IntPtr.Zero)
                {
                    return null;
                }
                // The text is copied before the wrapper is disposed, and a zero pointer gives null
                // rather than an empty string.
                using (Peru.String str = new Peru.String(pString))
                {
                    return str.ToString();
                }
            }
        }

        /// <summary>
        /// Gets the extensions supported by this playlist type.
        /// </summary>
        public string[] Extensions
        {
            // ToArray returns a new array on each call, so changes to it leave the cache
            // untouched.
            get { return m_extensions.ToArray(); }
        }
    }
}
