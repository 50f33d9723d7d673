/*
 * Converts audio into a target file using a codec's sample rate, channels, sample size, quality
 * and bit rates. The input is either a MusicTrack's source file or an AudioSource handed in
 * directly. Execute checks the target and input, creates the source if needed, and builds an
 * AudioFormat on a temp path obtained from Utils.getTempFileUri. It then makes sure the target
 * folder exists and runs an AudioEncoder with a progress callback. Finally it moves the temp file
 * onto the target unless Aborted was set. The callback updates the track's progress and text,
 * raises Progress, and hands !Aborted back to the encoder. The finally block releases whatever is
 * left, deletes a leftover temp file and forces a garbage collection.
 */
using System;
using System.IO;
using System.Windows;

using Common.Logging.Classes;
using Common.Logging.Interfaces;

using MusicStudio.Interop.Classes;
using MusicStudio.Interop;
using AudioEncoder = MusicStudio.Interop.Classes.AudioEncoder;

using Ash_Lang = Ash_Lang2.Interop.Lang;

namespace MusicStudio.Classes
{
    public class TrackConverter
    {
        /// <summary>
        /// Backing delegate for the Progress event. AudioConvertCallbackFunc reads and invokes it
        /// directly.
        /// </summary>
        private Types.ProgressHandler   m_progressHandler;
        private MusicTrack              track;
        private AudioSource             source;
        private Peru.Uri                targetURI;
        private bool                    tempFile;
        private bool                    aborted;
        private MusicStudio.Interfaces.ICodec codec;
        private AudioEncoder.AudioEncoderCallback progressCallback;

        /// <summary>
        /// Custom add and remove avoid a lock. Each one combines the handler with the current field
        /// value and swaps it in only if the field is still unchanged, retrying otherwise, so
        /// concurrent subscriptions do not lose handlers.
        /// </summary>
        public event Types.ProgressHandler Progress
        {
            add
            {
                Types.ProgressHandler handler = m_progressHandler;
                Types.ProgressHandler compare;
                do
                {
                    compare = handler;
                    Types.ProgressHandler combined = (Types.ProgressHandler)System.Delegate.Combine(compare, value);
                    // CompareExchange returns what the field held. If that differs from compare,
                    // another thread changed it in between, and the loop retries with that newer
                    // value.
                    handler = System.Threading.Interlocked.CompareExchange<Types.ProgressHandler>(ref m_progressHandler, combined, compare);
                } while (handler != compare);
            }
            remove
            {
                Types.ProgressHandler handler = m_progressHandler;
                Types.ProgressHandler compare;
                do
                {
                    compare = handler;
                    Types.ProgressHandler removed = (Types.ProgressHandler)System.Delegate.Remove(compare, value);
                    handler = System.Threading.Interlocked.CompareExchange<Types.ProgressHandler>(ref m_progressHandler, removed, compare);
                } while (handler != compare);
            }
        }
        /// <summary>
        /// With tempFile true, init also points the track's TempSourceURI at the target.
        /// </summary>
        public TrackConverter(MusicTrack track, MusicStudio.Interfaces.ICodec codec, Peru.Uri targetURI, bool tempFile) {
            Aborted = false;
            this.track = track;
            init(codec, targetURI, tempFile);
        }
        /// <summary>
        /// Here track stays null, so init sets no TempSourceURI and the callback reports no track
        /// progress.
        /// </summary>
        public TrackConverter(AudioSource source, MusicStudio.Interfaces.ICodec codec, Peru.Uri targetURI, bool tempFile) {
            Aborted = false;
            this.source = source;
            init(codec, targetURI, tempFile);
        }
        private void init(MusicStudio.Interfaces.ICodec codec, Peru.Uri targetURI, bool tempFile) {
            this.targetURI = targetURI;
            this.tempFile = tempFile;
            this.codec = codec;
            if (tempFile && track != null) track.TempSourceURI = this.targetURI;
        }

        public void Execute()
        {
            if (targetURI == null || targetURI.IsEmpty)
                throw new ArgumentException("Missing target file path.");
            if (targetURI.IsFolder)
                throw new ArgumentException("Target path is not a file path.");

            // When a source was supplied, the track checks are skipped entirely.
            if (source == null)
            {
                if (track == null || track.SourceURI == null || track.SourceURI.IsEmpty || track.SourceURI.IsFolder)
                    throw new ArgumentException("Missing track or track source URI.");
            }

            // Encoding goes to this temp path, and the target is only replaced by the move at the
            // end.
            Peru.Uri tempPath = Utils.getTempFileUri(targetURI);
            if (tempPath == null) throw new Exception(string.Format("Could not create temp file name for '{0}'", Utils.PeruUriToString(targetURI)));

            bool bSourceCreated = false;

            AudioFormat    audioFormat = null;
            AudioEncoder   encoder = null;
            try
            {
                // A source created here is marked with bSourceCreated, so only this one is
                // disposed by the converter.
                if (source == null && track != null)
                {
                    source = new AudioSource(track.SourceURI, codec.SampleRate, codec.Channels, codec.BytesPerSample, true);
                    bSourceCreated = true;
                }
                if (source == null || !source.IsOk)
                {
                    Exception exc = null;
                    // The exception type depends on the cause. No track or URI gives a generic
                    // error, a missing file gives FileNotFoundException, and anything else gives a
                    // generic error naming the file.
                    if (track == null || track.SourceURI == null)
                    {
                        exc = new Exception("Could not create AudioSource.");
                    }
                    else if (Peru.System.FileExists(track.SourceURI) == false)
                    {
                        exc = new FileNotFoundException("The file '" + Utils.PeruUriToString(track.SourceURI) + "' is missing.");
                    }
                    else
                    {
                        exc = new Exception("Could not create AudioSource for file '" + Utils.PeruUriToString(track.SourceURI) + "'.");
                    }
                    throw exc;
                }
                // Records whether the source was open at this point, so that only a source that
                // was not open yet is closed after encoding.
                var sOpened = source.IsOpened;

                // Codec bit rates are in kbit/s and are multiplied into bit/s, e.g.
                // KBitRateNominal 192 becomes 192000.
                audioFormat = new AudioFormat(tempPath, codec.SampleRate, codec.Channels, codec.BytesPerSample, codec.AudioQuality, codec.KBitRateNominal * 1000, codec.KBitRateMin * 1000, codec.KBitRateMax * 1000);
                if (audioFormat == null || !audioFormat.IsOk)
                {
                    Exception exc = null;
                    if (track != null && track.SourceURI != null)
                        exc = new Exception("Could not find target AudioFormat for file '" + Utils.PeruUriToString(track.SourceURI) + "'.");
                    else
                        exc = new Exception("Could not find target AudioFormat.");
                    throw exc;
                }
                // A delegate assigned through ConvertCallback beforehand is used instead of
                // AudioConvertCallbackFunc. Keeping it in a field holds a reference to it for the
                // whole Encode call.
                if (progressCallback == null)
                    progressCallback = new AudioEncoder.AudioEncoderCallback(AudioConvertCallbackFunc);

                // Make sure target directory exists
                Peru.Uri targetFolder = targetURI.ParentFolderURI;
                // The folder is created only when the parent is reported as a folder and is
                // missing. The second FolderExists check turns a failed creation into
                // UnauthorizedAccessException.
                if (targetFolder != null && targetFolder.IsFolder == true && Peru.System.FolderExists(targetFolder) == false) {
                    Peru.System.CreateFolder(targetFolder, false);
                    if (Peru.System.FolderExists(targetFolder) == false) {
                        throw new UnauthorizedAccessException(string.Format("Could not create target directory '{0}'", Utils.PeruUriToString(targetFolder)));
                    }
                }
                if (targetFolder != null) targetFolder.Dispose();
                targetFolder = null;

                encoder = new AudioEncoder(source, audioFormat);
                encoder.Callback = progressCallback;
                // Encode runs to completion here, invoking the callback as it progresses.
                encoder.Encode();
                // On success, the encoder and format are released and set to null here, so the
                // finally block finds nothing left to dispose for them.
                encoder.Callback = null;
                encoder.Dispose();
                encoder = null;
                if (audioFormat.IsOpened) audioFormat.Close();
                audioFormat.Dispose();
                audioFormat = null;

                if (!sOpened) source.Close();
                if (bSourceCreated && source != null) source.Dispose();
                // The field is cleared even for a caller-supplied source. A second Execute on the
                // same instance therefore needs a track, or it throws ArgumentException.
                source = null;

                // When aborted, nothing is moved, the finally block deletes the temp file, and the
                // target is left untouched.
                if (!Aborted) Peru.System.MoveFile(tempPath, targetURI, true);
            }
            finally
            {
                if (encoder != null)
                {
                    encoder.Callback = null;
                    encoder.Dispose();
                }
                encoder = null;
                if (audioFormat != null) audioFormat.Dispose();
                audioFormat = null;
                if (bSourceCreated && source != null)
                {
                    source.Dispose();
                    source = null;
                }
                // This runs after success and failure alike. After a successful move, FileExists
                // on the temp path is false. Deletion errors are swallowed so they cannot replace
                // the exception that is already propagating.
                if (tempPath != null)
                {
                    try {
                        if (Peru.System.FileExists(tempPath)) Peru.System.DeleteFile(tempPath);
                    } catch (Exception) { }
                    tempPath.Dispose();
                }
                tempPath = null;
                // Clearing the field means a callback set through ConvertCallback applies to a
                // single Execute only.
                if (progressCallback != null) progressCallback = null;
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }
        }

        public AudioEncoder.AudioEncoderCallback ConvertCallback
        {
            get { return progressCallback; }
            set { progressCallback = value; }
        }
        /// <summary>
        /// With no track, this only reports the abort flag: no progress text is set and no event is
        /// raised. For example, progress 0.5 on a track whose Filename is "a.wav" sets ProgressText
        /// to "Converting: a.wav" when the default text is returned.
        /// </summary>
        public bool AudioConvertCallbackFunc(double progress, int streamIndex)
        {
            if (track != null)
            {
                track.Progress = progress;
                string sText = Ash_Lang.@_("MusicStudio.trackconverting.progresstext.converting", "Converting: %TRACKNAME%");
                sText = sText.Replace("%TRACKNAME%", track.Filename);
                track.ProgressText = sText;
                if (m_progressHandler != null) m_progressHandler(Types.ProgressType.CONVERTING, sText, progress);
            }

            return !Aborted;
        }

        /// <summary>
        /// Setting this during Execute makes the callback return false and skips the final move.
        /// </summary>
        public bool Aborted
        {
            get { return aborted; }
            set { aborted = value; }
        }
        public MusicTrack Track
        {
            get { return track; }
        }
    }
}
