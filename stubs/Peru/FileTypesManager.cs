// Replacement for the maker's base framework (Peru): the system's file associations.
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Peru
{
    /// <summary>
    /// Reads file associations from HKEY_CLASSES_ROOT (Windows only).
    /// </summary>
    public static class FileTypesManager
    {
        /// <summary>
        /// The file type registered for an extension (with or without dot); null when none is
        /// registered or on other systems.
        /// </summary>
        public static FileType GetFileTypeFromExtension(string extension)
        {
            if (!OperatingSystem.IsWindows())
                return null;
            string progId;
            using (RegistryKey extKey = Registry.ClassesRoot.OpenSubKey(extension.StartsWith(".") ? extension : "." + extension))
                progId = extKey == null ? null : extKey.GetValue("") as string;
            if (string.IsNullOrEmpty(progId))
                return null;

            string displayName, command;
            using (RegistryKey progKey = Registry.ClassesRoot.OpenSubKey(progId))
            using (RegistryKey commandKey = progKey == null ? null : progKey.OpenSubKey(@"shell\open\command"))
            {
                displayName = progKey == null ? progId : progKey.GetValue("") as string ?? progId;
                command = commandKey == null ? null : commandKey.GetValue("") as string;
            }
            return new FileType(displayName, command == null ? null : ApplicationFromCommand(command));
        }

        /// <summary>
        /// The program of an open command: the quoted first part, else everything up to ".exe".
        /// </summary>
        private static string ApplicationFromCommand(string command)
        {
            string c = Environment.ExpandEnvironmentVariables(command).Trim();
            if (c.StartsWith("\""))
                return c.Substring(1, Math.Max(0, c.IndexOf('"', 1) - 1));
            int exe = c.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            return exe >= 0 ? c.Substring(0, exe + 4) : c.Split(' ')[0];
        }
    }

    /// <summary>
    /// A registered file type and its associated program.
    /// </summary>
    public class FileType : IDisposable
    {
        internal FileType(string displayName, string application)
        {
            DisplayName = displayName;
            if (string.IsNullOrEmpty(application))
                return;
            AssociatedApplicationUri = Pathes.NativePathToUri(application);
            AssociatedApplicationName = File.Exists(application) ? FileVersionInfo.GetVersionInfo(application).FileDescription : null;
            if (string.IsNullOrEmpty(AssociatedApplicationName))
                AssociatedApplicationName = Path.GetFileNameWithoutExtension(application);
        }

        /// <summary>The type's description, e.g. "MP3 Audio File".</summary>
        public string DisplayName { get; }

        /// <summary>The program that opens the type, null if none.</summary>
        public Uri AssociatedApplicationUri { get; }

        /// <summary>The program's description (or file name).</summary>
        public string AssociatedApplicationName { get; }

        /// <summary>Nothing to release.</summary>
        public void Dispose()
        {
        }
    }
}
