// Replacement for the maker's base framework (Peru): base of the wrappers around handles of the
// native playlist library (playlist_shared).
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Peru
{
    /// <summary>
    /// Owns one native handle and releases it once, on Dispose or else in the finalizer.
    /// </summary>
    public class BaseObject : IDisposable
    {
        #region External calls
        /// <summary>
        /// Every native object starts with its own release function; this export calls it.
        /// </summary>
        [DllImport("playlist_shared.dll", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern void playlist_shared_release(IntPtr instance);
        #endregion

        /// <summary>
        /// The native handle; zero when there is none or after release.
        /// </summary>
        protected IntPtr instance;

        #region Construction/Destruction

        public BaseObject(IntPtr instance)
        {
            this.instance = instance;
        }

        ~BaseObject()
        {
            Release();
        }

        /// <summary>
        /// Releases the native handle; later calls do nothing.
        /// </summary>
        public virtual void Dispose()
        {
            Release();
            GC.SuppressFinalize(this);
        }

        private void Release()
        {
            IntPtr handle = Interlocked.Exchange(ref instance, IntPtr.Zero);
            if (handle != IntPtr.Zero)
            {
                playlist_shared_release(handle);
            }
        }
        #endregion

        /// <summary>
        /// Gets the native handle.
        /// </summary>
        public IntPtr Instance
        {
            get { return instance; }
        }
    }
}
