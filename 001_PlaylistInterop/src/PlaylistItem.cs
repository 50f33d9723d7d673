/*
 * Wraps a native playlist item handle and exposes its title and URI. Two constructors ask the
 * library for a new native item, either empty or built from a URI and a title, and a null URI is
 * passed on as a null string. The third constructor adopts a handle the library has already
 * returned. Getters copy the native string into a managed one through a Peru.String that is
 * disposed straight after, and setters pass UTF-16 strings to the library.
 */
using System;
using Playlist.Interop;
using Peru;
using System.Runtime.InteropServices;

namespace Playlist.Interop
{
    /// <summary>
    /// Represents an item in the playlist.
    /// </summary>
    public class PlaylistItem : BaseObject
    {
        private const string DllName = "playlist_shared.dll";
        #region External Calls
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr playlist_shared_PlayListItem_createNew();

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr playlist_shared_PlayListItem_createNew1([MarshalAs(UnmanagedType.LPWStr)] string uri, [MarshalAs(UnmanagedType.LPWStr)] string title);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr playlist_shared_PlayListItem_getTitle(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern int playlist_shared_PlayListItem_setTitle(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string title);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr playlist_shared_PlayListItem_getUri(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern int playlist_shared_PlayListItem_setUri(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string uri);
        #endregion

        #region Construction

        public PlaylistItem()
            : base(playlist_shared_PlayListItem_createNew())
        {

        }

        /// <summary>
        /// The URI is turned into text before the base constructor runs, because the native call
        /// takes only strings.
        /// </summary>
        public PlaylistItem(Peru.Uri uri, string title)
            : base(playlist_shared_PlayListItem_createNew1(uri == null ? null : uri.ToString(), title))
        {

        }
        /// <summary>
        /// Used for pointers the library hands back, such as from PlaylistFile.GetItem; no native
        /// item is created here.
        /// </summary>
        public PlaylistItem(IntPtr instance)
            : base(instance)
        {

        }
        #endregion

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title
        {
            get
            {
                IntPtr pStr = playlist_shared_PlayListItem_getTitle(instance);
                if (pStr == IntPtr.Zero)
                {
                    return null;
                }
                // The text is copied out before the Peru.String wrapper is disposed at the end of
                // the using block.
                using (Peru.String str = new Peru.String(pStr))
                {
                    return str.ToString();
                }
            }
            set
            {
                // The int result of the native setter is not read, so the caller gets no success
                // or failure from assigning Title.
                playlist_shared_PlayListItem_setTitle(instance, value);
            }
        }

        /// <summary>
        /// Gets or sets the URI.
        /// </summary>
        public Peru.Uri Uri
        {
            get
            {
                IntPtr pStr = playlist_shared_PlayListItem_getUri(instance);
                if (pStr == IntPtr.Zero)
                {
                    return null;
                }
                string sUri = null;
                using (Peru.String str = new Peru.String(pStr))
                {
                    sUri = str.ToString();
                }
                // An empty native string is treated like a missing one, so both a zero pointer and
                // empty text give null rather than an empty Uri.
                if (sUri == null || sUri.Length < 1)
                {
                    return null;
                }
                return new Peru.Uri(sUri);
            }
            set
            {
                // A null value is sent as a null string; otherwise the text from the URI's
                // ToString is passed, and the native result is not read.
                playlist_shared_PlayListItem_setUri(instance, value == null ? null : value.ToString());
            }
        }
    }
}
