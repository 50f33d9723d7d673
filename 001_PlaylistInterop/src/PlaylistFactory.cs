using System;
using Playlist.Interop;
using System.Runtime.InteropServices;
using Peru;

namespace Playlist.Interop
{
    /// <summary>
    /// Provides the service of loading and saving playlist files.
    /// Also provides information on support in the underlying lybrary.
    /// </summary>
    public static class PlaylistFactory
    {
        /// <summary>
        /// Every wrapper class names the same native library; the names must stay in step.
        /// </summary>
        private const string DllName = "playlist_shared.dll";

        #region External calls
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern IntPtr playlist_shared_PlaylistFactory_loadPlaylist([MarshalAs(UnmanagedType.LPWStr)] string uri);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern int playlist_shared_PlaylistFactory_savePlaylist(IntPtr playlistInstance, [MarshalAs(UnmanagedType.LPWStr)] string uri);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern IntPtr playlist_shared_PlaylistFactory_getEmptyPlaylist();

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern int playlist_shared_PlaylistFactory_isPlaylistSupported([MarshalAs(UnmanagedType.LPWStr)] string uri);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern int playlist_shared_PlaylistFactory_getSupportedFileTypesCount();

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern IntPtr playlist_shared_PlaylistFactory_getSupportedFileTypeAt(int index);

        #endregion


        /// <summary>
        /// Loads the playlist.
        /// </summary>
        /// <param name="uri">The URI of the playlist.</param>
        public static PlaylistFile LoadPlaylist(Peru.Uri uri)
        {
            // A null or empty URI returns null without calling the native loader.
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
        public static PlaylistFile LoadPlaylist(string uri)
        {
            if (uri == null || uri.Length < 1)
            {
                return null;
            }
            // The URI crosses as a UTF-16 string; a zero handle means the load failed.
            IntPtr instance = playlist_shared_PlaylistFactory_loadPlaylist(uri);
            if (instance == IntPtr.Zero)
            {
                return null;
            }
            // The caller owns the returned playlist and must dispose it.
            return new PlaylistFile(instance);
        }

        /// <summary>
        /// Saves the playlist to file.
        /// </summary>
        /// <param name="playlist">The playlist.</param>
        /// <param name="uri">The URI where to save the file.</param>
        public static bool SavePlaylist(PlaylistFile playlist, Peru.Uri uri)
        {
            // An empty playlist is refused here, so an empty file is never written; ItemCount
            // makes a native call before the URI is checked.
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
        public static bool SavePlaylist(PlaylistFile playlist, string uri)
        {
            // Same checks as the Uri overload, repeated because this overload can be called
            // directly.
            if (playlist == null || playlist.Instance == IntPtr.Zero || playlist.ItemCount <= 0 ||
                uri == null || uri.Length < 1)
            {
                return false;
            }
            int ret = playlist_shared_PlaylistFactory_savePlaylist(playlist.Instance, uri);
            // Native success is 1; every other value, including other non-zero values, maps to
            // false.
            return ret == 1;
        }

        /// <summary>
        /// Gets the empty playlist.
        /// </summary>
        public static PlaylistFile GetEmptyPlaylist()
        {
            // A new native playlist owned by the caller; null when the library cannot create one.
            IntPtr instance = playlist_shared_PlaylistFactory_getEmptyPlaylist();
            if (instance == IntPtr.Zero)
            {
                return null;
            }
            return new PlaylistFile(instance);
        }

        /// <summary>
        /// Determines whether the playlist is supported.
        /// </summary>
        /// <param name="uri">The playlist URI.</param>
        public static bool IsPlaylistSupported(Peru.Uri uri)
        {
            if (uri == null || uri.IsEmpty)
            {
                return false;
            }
            return IsPlaylistSupported(uri.ToString());
        }

        /// <summary>
        /// Determines whether the playlist is supported.
        /// </summary>
        /// <param name="uri">The playlist URI.</param>
        public static bool IsPlaylistSupported(string uri)
        {
            // A null or empty string returns false without calling the native side.
            if (uri == null || uri.Length < 1)
            {
                return false;
            }
            int ret = playlist_shared_PlaylistFactory_isPlaylistSupported(uri);
            // Only an exact 1 counts as supported.
            if (ret == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the number of supported playlist types.
        /// </summary>
        public static int PlaylistTypeCount
        {
            // Read from the native library on every access; nothing is cached.
            get { return playlist_shared_PlaylistFactory_getSupportedFileTypesCount(); }
        }

        /// <summary>
        /// Gets the specified supported playlist type.
        /// </summary>
        /// <param name="index">The index.</param>
        public static PlaylistType GetPlayListType(int index)
        {
            // Valid indexes run from 0 to PlaylistTypeCount - 1; an index the library rejects
            // gives a zero handle and so null.
            IntPtr instance = playlist_shared_PlaylistFactory_getSupportedFileTypeAt(index);
            if (instance == IntPtr.Zero)
            {
                return null;
            }
            // Each call builds a new wrapper and reads the extension list again.
            return new PlaylistType(instance);
        }
    }
}
