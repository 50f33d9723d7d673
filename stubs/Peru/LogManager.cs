// Replacement for the maker's base framework (Peru): the global log manager handed to the engine.
using System;
using System.Runtime.InteropServices;

namespace Peru
{
    /// <summary>
    /// The process-wide log manager. The engine receives a handle to it (a GCHandle of the
    /// instance) to register as a proxy; Dispose releases the handle.
    /// </summary>
    public class LogManager : IDisposable
    {
        private static readonly LogManager m_instance = new LogManager();
        private GCHandle m_handle;

        private LogManager()
        {
            m_handle = GCHandle.Alloc(this);
        }

        /// <summary>The global instance.</summary>
        public static LogManager Instance { get { return m_instance; } }

        /// <summary>The handle of the global instance.</summary>
        public static IntPtr GetGlobalLogmanagerInstancePtr()
        {
            return GCHandle.ToIntPtr(m_instance.m_handle);
        }

        /// <summary>Releases the handle.</summary>
        public void Dispose()
        {
            if (m_handle.IsAllocated)
                m_handle.Free();
        }
    }
}
