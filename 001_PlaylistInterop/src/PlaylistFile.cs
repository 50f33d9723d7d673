/*
 * Wraps a native playlist handle held by BaseObject and reads or grows its item list through the
 * shared library. AddItem creates a native item from a URI and title and hands its handle to the
 * native playlist. When that succeeds, the wrapper is kept in m_aOwnedItems so that Dispose
 * disposes it before the base object. GetItem returns a new wrapper on each call, and those
 * wrappers are not tracked in that list.
 */
using System;
using Playlist.Interop;
using Peru;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Playlist.Interop
{
    /// <summary>
    /// Represents a playlist.
    /// </summary>
    public class PlaylistFile : BaseObject
    {
        private const string DllName = "playlist_shared.dll";
        /// <summary>
        /// Wrappers for the items this playlist added successfully; Dispose disposes them and then
        /// sets the list to null.
        /// </summary>
        private List<PlaylistItem> m_aOwnedItems;
        #region External calls
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern int playlist_shared_Playlist_getItemsCount(IntPtr instance);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern IntPtr playlist_shared_Playlist_getItemAt(IntPtr instance, int index);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        protected static extern int playlist_shared_Playlist_addItem(IntPtr instance, IntPtr item);
        #endregion

        #region Construction/Destruction

        public PlaylistFile(IntPtr instance)
            : base(instance)
        {
            m_aOwnedItems = new List<PlaylistItem>();
        }

        public override void Dispose()
        {
            // Owned items are disposed only while the playlist handle is non-zero; base.Dispose
            // runs in either case.
            if (instance != IntPtr.Zero)
            {
                foreach (PlaylistItem item in m_aOwnedItems)
                {
                    item.Dispose();
                }
                m_aOwnedItems = null;
            }
            base.Dispose();
        }
        #endregion

        /// <summary>
        /// Gets the number of items in the playlist.
        /// </summary>
        public int ItemCount
        {
            get { return playlist_shared_Playlist_getItemsCount(instance); }
        }

        /// <summary>
        /// Gets an item at a specific index.
        /// </summary>
        /// <param name="index">The index.</param>
        public PlaylistItem GetItem(int index)
        {
            // Each call builds a new PlaylistItem around the pointer the library returns, so two
            // calls for the same index give two separate wrappers.
            IntPtr pItem = playlist_shared_Playlist_getItemAt(instance, index);
            if (pItem != IntPtr.Zero)
            {
                return new PlaylistItem(pItem);
            }
            return null;
        }

        /// <summary>
        /// Adds the item to the playlist.
        /// </summary>
        /// <param name="itemUri">The URI for item to add.</param>
        /// <param name="itemTitle">The title for the item.</param>
        public bool AddItem(Peru.Uri itemUri, string itemTitle)
        {
            PlaylistItem item = new PlaylistItem(itemUri, itemTitle);
            if (item == null)
            {
                return false;
            }
            // The library reports success as 1; any other value keeps the item out of the owned
            // list and disposes its wrapper.
            int ret = playlist_shared_Playlist_addItem(instance, item.Instance);
            if (ret == 1)
            {
                m_aOwnedItems.Add(item);
                return true;
            }
            item.Dispose();
            return false;
        }
    }
}
