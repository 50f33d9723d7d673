using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.CompilerServices;
using Ash_Lang2.Interop;
using MusicStudio.Pages;
using System.Windows;
using MusicStudio.Classes;
using MusicStudio.Controls;
using System.Windows.Threading;

using Playlist.Interop;
using System.Runtime.InteropServices.ComTypes;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MusicStudio
{ 
    /// <summary>
    /// Holder for shared delegates and enums used by ripping, burning, converting and recording.
    /// </summary>
    public class Types
    {
        public Types()
        {
        }
        #region Define Types

        /// <summary>
        /// Progress handler prototype for buffering, recording and encoding
        /// </summary>
        /// <param name="progressType">Progress reason</param>
        /// <param name="progressText">Progress text</param>
        /// <param name="progress">Progress done</param>
        public delegate bool ProgressHandler(ProgressType progressType, string progressText, double progress);

        /// <summary>
        /// Callback delegate prototype to notify the main dialog about new recorded track
        /// </summary>
        /// <param name="track">track</param>
        public delegate bool TrackLoaded(MusicTrack track);
        
        
        /// <summary>
        /// Callback delegate prototype to ask the user whether to continue after a warning
        /// </summary>
        /// <param name="sMessage">message that shows the reason for the warning</param>
        /// <param name="nSecondsToAutoContinue">seconds until continuing automatically</param>
        /// <returns>true - continue, please; false no.</returns>
        public delegate bool WorkerContinueWarningHandler(string sMessage, int nSecondsToAutoContinue);

        /// <summary>
        /// Drive modes
        /// </summary>
        public enum DriveType
        {
            /// <summary>
            /// A drive used as source for reading.
            /// </summary>
            READ,
            /// <summary>
            /// A drive used as target for burning.
            /// </summary>
            WRITE
        }
        
        /// <summary>
        /// Reported through ProgressHandler so one handler can tell which operation is running.
        /// </summary>
        public enum ProgressType
        {
            UNKNOWN,
            BUFFERING,
            BURNAUDIOCD,
            /// <summary>
            /// Ripping audio tracks from audio cd and writes it to harddisk
            /// </summary>
            RIPAUDIOCD,
            /// <summary>
            /// Copy file(s)
            /// </summary>
            COPYFILE,
            /// <summary>
            /// Write newly created filetag to file
            /// </summary>
            WRITEFILETAG,
            /// <summary>
            /// Recording audio via linein or raw-drive direct mode
            /// </summary>
            RECORDING,
            /// <summary>
            /// Analysing source
            /// </summary>
            ANALYZING,
            /// <summary>
            /// Encoding source to destination file
            /// </summary>
            ENCODING,
            /// <summary>
            /// Mixing multiple tracks to one file
            /// </summary>
            MIXING,
            /// <summary>
            /// Converting one audio format into another.
            /// </summary>
            CONVERTING,
            /// <summary>
            /// Erasing a rewritable disc.
            /// </summary>
            ERASEDISC,
            /// <summary>
            /// Renaming a file.
            /// </summary>
            RENAMEFILE
        };

        /// <summary>
        /// Encoding presets ordered from lowest to highest; CUSTOM takes its values from the user
        /// instead.
        /// </summary>
        public enum Quality
        {
            /// <summary>
            /// Encoding medium quality
            /// </summary>
            MEDIUM,
            /// <summary>
            /// Encoding good quality
            /// </summary>
            GOOD,
            /// <summary>
            /// Encoding Music-CD quality
            /// </summary>
            CD,
            /// <summary>
            /// Encoding HQ quality
            /// </summary>
            HQ,
            /// <summary>
            /// Encoding Custom quality, user defined quality mode
            /// </summary>
            CUSTOM
        };
        #endregion
    }
}
