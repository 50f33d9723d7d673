// Replacement for the program's native audio engine wrapper (MusicStudio.Interop): start-up and
// shutdown calls, the crash log and the features the engine offers. The engine needs no set-up,
// so they succeed.
using System;
using System.IO;
using System.Windows;
using LangID2.Interop;

namespace MusicStudio.Interop
{
    /// <summary>
    /// Entry points of the audio engine.
    /// </summary>
    public static class MusicStudio
    {
        #region Members
        private static readonly Features m_features = new Features();
        #endregion

        #region Properties
        /// <summary>
        /// The modules and codecs the engine offers.
        /// </summary>
        public static Features Features
        {
            get { return m_features; }
        }

        /// <summary>
        /// Extended drive search setting (the stand-in drive needs no search).
        /// </summary>
        public static bool ExtendedSearch { get; set; }

        /// <summary>
        /// Handle handed to the drive engine's Init.
        /// </summary>
        public static IntPtr ADAV
        {
            get { return IntPtr.Zero; }
        }
        #endregion

        #region Start-up and shutdown
        /// <summary>
        /// Called first at start-up; 0 = go on.
        /// </summary>
        public static int OnBeforeStartup()
        {
            return 0;
        }

        /// <summary>
        /// Initializes the engine; 0 = go on.
        /// </summary>
        public static int InitStartup()
        {
            return 0;
        }

        /// <summary>
        /// Appends the time, the application name, the extra text and the exception to logFile when
        /// the process ends on an unhandled exception.
        /// </summary>
        public static void InitCrashhandler(string logFile, string appName, string extra)
        {
            AppDomain.CurrentDomain.UnhandledException += delegate(object sender, UnhandledExceptionEventArgs e)
            {
                File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + appName + " crashed. " + extra + Environment.NewLine + e.ExceptionObject + Environment.NewLine);
            };
        }

        public static void Init_GUI(string app, string productNo, string version, bool preRelease, string registryKey, string langId)
        {
        }

        public static void OnWindowShown(Window window)
        {
        }

        public static void AddProxyLogManager(IntPtr logManager)
        {
        }

        public static void RemoveProxyLogManager(IntPtr logManager)
        {
        }

        public static void SetLanguageID(LanguageID id)
        {
        }

        public static void DeInitAll()
        {
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Playback needs no system media player.
        /// </summary>
        public static bool CheckMediaPlayerPresence()
        {
            return true;
        }

        /// <summary>
        /// Decoded data is not cached, so there is nothing to clear.
        /// </summary>
        public static void ClearTempDataMemoryManager()
        {
        }

        /// <summary>
        /// Media information is read by managed code; nothing to load.
        /// </summary>
        public static void LoadMediaInfoDllIfNeeded()
        {
        }

        public static void UnloadMediaInfoDllIfNeeded()
        {
        }
        #endregion
    }

    /// <summary>
    /// Modules and codecs of this build: every one except the encoders that SoundFlow.Codecs.FFMpeg
    /// lacks (AAC, WMA).
    /// </summary>
    public class Features
    {
        public bool EnableMp3Support { get { return true; } }
        public bool EnableWmaSupport { get { return false; } }
        public bool EnableOggSupport { get { return true; } }
        public bool EnableWavSupport { get { return true; } }
        public bool EnableFlacSupport { get { return true; } }
        public bool EnableOpusSupport { get { return true; } }
        public bool EnableAacSupport { get { return false; } }
        public bool ModuleAudioSplitter { get { return true; } }
        public bool ModulePlaylistGenerator { get { return true; } }
        public bool EditThreeTrackSupport { get { return true; } }
        public bool AnalyzeAutoRepairSupport { get { return true; } }
    }
}
