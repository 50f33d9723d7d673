// Replacement for the maker's Common library: the application base with start-up hook, language path and crash logs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Common.Logging.Classes;

namespace Common
{
    /// <summary>
    /// Runs before start-up; returning false stops it.
    /// </summary>
    public delegate bool AshStartupEventHandler(object sender, StartupEventArgs e);

    /// <summary>
    /// Application base: start-up hook, language folder and the log and crash files of the log folder.
    /// </summary>
    public class AshApplication : Application
    {
        #region Constants

        private const string CrashLogPattern = "*.crash";

        #endregion

        #region Events

        /// <summary>
        /// Raised before the application starts; any handler returning false ends the start.
        /// </summary>
        public event AshStartupEventHandler BeforeStartup;

        #endregion

        #region Properties

        /// <summary>
        /// The "Languages" folder beside the executable.
        /// </summary>
        public string LanguagePath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Languages"); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Asks <see cref="BeforeStartup"/> first and runs the application only if every handler agrees;
        /// otherwise returns the exit code without starting (no OnStartup, no window).
        /// </summary>
        public new int Run()
        {
            if (BeforeStartup != null)
            {
                // The event args are made as the application makes them; their Args come from the command line.
                StartupEventArgs args = (StartupEventArgs)Activator.CreateInstance(typeof(StartupEventArgs), true);
                foreach (AshStartupEventHandler handler in BeforeStartup.GetInvocationList())
                {
                    if (!handler(this, args))
                        return Environment.ExitCode;
                }
            }
            return base.Run();
        }

        /// <summary>
        /// The file a native library's crash handler writes its crash log to.
        /// </summary>
        public string CreateCrashlogFilenameForLibrary(string libraryName)
        {
            return Path.Combine(LogfileManager.Instance.LogFolder, Path.GetFileNameWithoutExtension(libraryName) + ".crash");
        }

        /// <summary>
        /// This and the previous session's logs and every crash log.
        /// </summary>
        public string[] GetLogFileList_AllLogsAndAllCrashes()
        {
            List<string> files = new List<string>(Directory.GetFiles(LogfileManager.Instance.LogFolder, "*.log"));
            files.AddRange(getCrashLogs());
            return files.ToArray();
        }

        /// <summary>
        /// This session's log and every crash log.
        /// </summary>
        public string[] GetLogFileList_ActualLogAndAllCrashes()
        {
            List<string> files = new List<string>();
            if (File.Exists(LogfileManager.Instance.CurrentLogFile))
                files.Add(LogfileManager.Instance.CurrentLogFile);
            files.AddRange(getCrashLogs());
            return files.ToArray();
        }

        /// <summary>
        /// True when a crash log was written since the last cleanup.
        /// </summary>
        public bool HasCrashLogs()
        {
            return getCrashLogs().Length > 0;
        }

        /// <summary>
        /// Deletes the crash logs.
        /// </summary>
        public void CleanupLastCrashes()
        {
            foreach (string file in getCrashLogs())
                File.Delete(file);
        }

        private static string[] getCrashLogs()
        {
            return Directory.GetFiles(LogfileManager.Instance.LogFolder, CrashLogPattern);
        }

        #endregion
    }
}
