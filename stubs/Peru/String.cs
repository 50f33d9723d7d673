// Replacement for the maker's base framework (Peru): a UTF-16 string returned by the native
// playlist library, owned by the caller.
using System;
using System.Runtime.InteropServices;

namespace Peru
{
    /// <summary>
    /// Wraps a native UTF-16 string from the CoTaskMem allocator and frees it on Dispose.
    /// Internal, so it never clashes with System.String in the program's files.
    /// </summary>
    internal class String : IDisposable
    {
        private IntPtr m_pString;

        public String(IntPtr pString)
        {
            m_pString = pString;
        }

        /// <summary>
        /// Copies the native string; null when there is none.
        /// </summary>
        public override string ToString()
        {
            return Marshal.PtrToStringUni(m_pString);
        }

        /// <summary>
        /// Frees the native string once.
        /// </summary>
        public void Dispose()
        {
            if (m_pString != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(m_pString);
                m_pString = IntPtr.Zero;
            }
        }
    }
}
