// Replacement for the maker's base framework (Peru): display information.
using System;
using System.Runtime.InteropServices;

namespace Peru
{
    /// <summary>
    /// Display information.
    /// </summary>
    public static class SystemInformation
    {
        [DllImport("user32.dll")]
        private static extern uint GetDpiForSystem();

        /// <summary>
        /// The DPI of a monitor (96 = 100 %). The program is system-DPI aware, so every monitor
        /// reports the system DPI; other systems report 96.
        /// </summary>
        public static int GetMontiorDPI(int monitor)
        {
            return OperatingSystem.IsWindows() ? (int)GetDpiForSystem() : 96;
        }
    }
}
