// Replacement for the maker's Common library: the file logger (one log file per session beside the crash logs).
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Common.Logging.Interfaces;

namespace Common.Logging.Interfaces
{
    /// <summary>
    /// A logger writing lines to the current log file.
    /// </summary>
    public interface ILog
    {
        void Info(string text);
        void Debug(string text);
        void Warning(string text);
        void Error(string text);
        void Exception(System.Exception exception);
    }
}

namespace Common.Logging.Classes
{
    /// <summary>
    /// Owns the log folder (%LOCALAPPDATA%\&lt;product&gt;\Logs) and the session's log file. The log of the
    /// previous session is kept as &lt;product&gt;.old.log.
    /// </summary>
    public sealed class LogfileManager
    {
        #region Fields

        private static readonly LogfileManager s_instance = new LogfileManager();
        private readonly object m_lock = new object();

        #endregion

        #region Construction

        private LogfileManager()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            string product = entry != null ? entry.GetName().Name : "Common";

            LogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), product, "Logs");
            Directory.CreateDirectory(LogFolder);
            CurrentLogFile = Path.Combine(LogFolder, product + ".log");
            if (File.Exists(CurrentLogFile))
                File.Move(CurrentLogFile, Path.Combine(LogFolder, product + ".old.log"), true);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The one manager of the process.
        /// </summary>
        public static LogfileManager Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// Folder of the log files and crash logs.
        /// </summary>
        internal string LogFolder { get; private set; }

        /// <summary>
        /// Log file of this session.
        /// </summary>
        internal string CurrentLogFile { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a logger named after the class whose code calls this (usually a static field initializer).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ILog GetCurrentClassLogger()
        {
            MethodBase caller = new StackFrame(1, false).GetMethod();
            return new Logger(this, caller != null && caller.DeclaringType != null ? caller.DeclaringType.FullName : "?");
        }

        /// <summary>
        /// Appends one line to the session's log file.
        /// </summary>
        internal void Write(string level, string source, string text)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + source + ": " + text + Environment.NewLine;
            lock (m_lock)
            {
                using (FileStream stream = new FileStream(CurrentLogFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(line);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Logger of one class.
    /// </summary>
    internal sealed class Logger : ILog
    {
        private readonly LogfileManager m_manager;
        private readonly string m_source;

        public Logger(LogfileManager manager, string source)
        {
            m_manager = manager;
            m_source = source;
        }

        public void Info(string text) { m_manager.Write("INFO", m_source, text); }
        public void Debug(string text) { m_manager.Write("DEBUG", m_source, text); }
        public void Warning(string text) { m_manager.Write("WARN", m_source, text); }
        public void Error(string text) { m_manager.Write("ERROR", m_source, text); }
        public void Exception(System.Exception exception) { m_manager.Write("EXCEPTION", m_source, exception.ToString()); }
    }
}
