/*
 * Wraps one audio input device as a bindable list entry that can run a test recording, a real
 * recording into a project file, or a one-time capability probe. StartTestRecordingAsync or
 * StartRecordingAsync choose the codec and target, and StartRecordingWorker launches a
 * BackgroundWorker. Its DoWork opens the device, builds an AudioSource, and then either runs a
 * TrackConverter into the target file or idles until aborted. The non-null worker field is the
 * shared recording state: it blocks overlapping starts, drives IsRecording and the button texts,
 * and is cleared last in DoWork's finally block. StopRecording only raises the m_bRecordingAborted
 * flag that the audio callbacks and the test loop read, and can wait for that clear. Failures
 * surface as an error key plus a localized message, both stored and sent to the caller's error
 * callback.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Codecs;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;
using MusicStudio.Classes.Projects;
using Peru;
using Peru.Media;
using Peru.Types;
using AudioEncoder = MusicStudio.Interop.Classes.AudioEncoder;

namespace MusicStudio.Classes
{
    /// <summary>
    /// Defines an audio recording device.
    /// </summary>
    public class AudioRecordingDevice : BaseBindingItem, IDisposable
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// sErrorType receives the internal error key, such as "Start.Recording" or the thrown
        /// exception's message; sLocalizedErrorMessage is the user-facing text built from it.
        /// </summary>
        public delegate void RecordingErrorHandler(object sender, string sErrorType, string sLocalizedErrorMessage);

        #region Fields

        /// <summary>
        /// These fields back Name, MediaAPI and State for entries made without an AudioInDevice;
        /// when a device is present, MediaAPI and State read from the device instead.
        /// </summary>
        private string m_sName;
        private MediaAPI m_api;
        private AudioDeviceState m_state;
        private bool m_bIsSelected;

        /// <summary>
        /// Null for device-less entries, which can then never record: StartRecordingWorker refuses
        /// to start and CanRecord returns false.
        /// </summary>
        private AudioInDevice m_device = null;

        // data for test and recording
        private bool m_bRecordingAborted = false;
        /// <summary>
        /// True only while the CanRecord probe runs; it makes the first recording callback abort
        /// the run, silences the volume meters and keeps both button texts on their Start captions.
        /// </summary>
        private bool m_bIsCanRecordTest = false;
        /// <summary>
        /// Non-null from StartRecordingWorker until the end of DoWork's finally block; every busy
        /// check and IsRecording read this field.
        /// </summary>
        private BackgroundWorker m_recordingThread = null;
        private ICodec m_recordingCodec = null;
        /// <summary>
        /// Null in test mode; the worker disposes and clears it when it finishes.
        /// </summary>
        private Peru.Uri m_recordTargetFile = null;
        /// <summary>
        /// Decides in DoWork whether a file is written and whether RecordingStarted and
        /// RecordingStopped are raised.
        /// </summary>
        private bool m_bIsInTestMode = false;
        /// <summary>
        /// Probe result cache: -1 means not yet probed, 0 means probed and failed or still probing,
        /// 1 means probed and usable. Once it leaves -1, this object is never probed again.
        /// </summary>
        private int m_nCanRecord = -1;

        // for display
        private double m_fRecordLeftVolume = 0f;
        private double m_fRecordRightVolume = 0f;
        private double m_fRecordSeconds = 0f;

        /// <summary>
        /// The three callbacks are created once in the device constructor and kept in fields, so
        /// the same delegate instances go to AudioSource and TrackConverter on every recording and
        /// stay referenced while this object lives.
        /// </summary>
        private AudioEncoder.AudioEncoderCallback m_progressCallback = null;
        private AudioSource.RecordingCallbackHandler m_recordingCallback = null;
        private AudioSource.RecordingVolumeCallbackHandler m_recordingVolumeCallback = null;


        /// <summary>
        /// RecordSeconds is pushed to bindings at most once per RECORD_SECONDS_UPDATE_TIMEOUT
        /// milliseconds, however often the recording callback fires.
        /// </summary>
        private DateTime m_lastRecSecondsUpdateTime = DateTime.Now;
        private readonly int RECORD_SECONDS_UPDATE_TIMEOUT = 250;

        private DateTime m_lastRecVolumeUpdateTime = DateTime.Now;
        /// <summary>
        /// Peak level per channel, with index 0 for left and 1 for right, collected between meter
        /// updates that happen at most every VOLUME_UPDATE_TIMEOUT milliseconds.
        /// </summary>
        private double[] m_volumeBuffer = new double[2];
        private readonly int VOLUME_UPDATE_TIMEOUT = 150;

        /// <summary>
        /// Backing delegates for the custom events below; the started and stopped handlers are
        /// invoked from DoWork on the worker thread.
        /// </summary>
        private Types.ProgressHandler m_progressCallbackHandler;
        private RecordingErrorHandler m_currentRecordingErrorCallback;
        private EventHandler m_recordingStartedHandler;
        private EventHandler m_recordingStoppedHandler;

        #endregion

        #region Construction
        /// <summary>
        /// Creates an entry with no AudioInDevice: MediaAPI and State come from the arguments,
        /// Volume reads 1.0, and no callbacks are set up.
        /// </summary>
        public AudioRecordingDevice(string sName, MediaAPI api, AudioDeviceState state)
        {
            m_sName = sName;
            m_api = api;
            m_state = state;
        }

        /// <summary>
        /// A null device yields an entry with an empty name and no callbacks; otherwise the name
        /// and API are copied and the recording callbacks are bound to this instance.
        /// </summary>
        public AudioRecordingDevice(AudioInDevice device)
        {
            m_device = device;
            if (m_device == null)
            {
                m_sName = "";
                return;
            }

            m_sName = device.Name;
            m_api = device.MediaAPI;

            m_progressCallback = AudioConvertCallbackFunc;
            m_recordingCallback = RecordingCallbackFunc;
            m_recordingVolumeCallback = RecordingVolumeCallbackFunc;
        }

        ~AudioRecordingDevice()
        {
            Dispose();
        }

        #endregion

        #region Properties

        public string Name 
        { 
            get
            {
                return m_sName;
            }
            set
            {
                m_sName = value;
                OnPropertyChanged("Name");
            }
        }

        public MediaAPI MediaAPI
        {
            get
            {
                if (m_device == null)
                    return m_api;
                return m_device.MediaAPI;
            }
        }

        public AudioDeviceState State
        {
            get
            {
                if (m_device == null)
                    return m_state;
                return m_device.State;
            }
        }

        /// <summary>
        /// Design mode shows 0.7, a device-less entry reports 1.0, and otherwise the device's own
        /// volume is used. Setting it on a device-less entry, or to the current value, does nothing
        /// and raises no notification.
        /// </summary>
        public double Volume
        {
            get
            {
                if (IsInDesignMode)
                    return 0.7;
                if (m_device == null)
                    return 1.0;
                return m_device.Volume;
            }
            set
            {
                if (m_device == null || m_device.Volume == value)
                    return;
                m_device.Volume = value;
                OnPropertyChanged("Volume");
            }
        }

        public AudioInDevice Device
        {
            get
            {
                return m_device;
            }
        }

        public bool IsSelected 
        { 
            get
            {
                return m_bIsSelected;
            }
            set
            {
                if(value != m_bIsSelected)
                {
                    m_bIsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Each accessor reads the current delegate, builds the combined or reduced one, and stores
        /// it with Interlocked.CompareExchange only if the field still holds what was read.
        /// Otherwise it retries, so concurrent subscribers on different threads don't overwrite
        /// each other. RecordingStarted and RecordingStopped use the same loop.
        /// </summary>
        public event Types.ProgressHandler RecordingProgress
        {
            add
            {
                Types.ProgressHandler progressCallbackHandler;
                Types.ProgressHandler originalProgressCallbackHandler;

                do
                {
                    originalProgressCallbackHandler = m_progressCallbackHandler;
                    progressCallbackHandler =
                        (Types.ProgressHandler) Delegate.Combine(originalProgressCallbackHandler, value);
                } while (originalProgressCallbackHandler !=
                         System.Threading.Interlocked.CompareExchange(ref m_progressCallbackHandler,
                             progressCallbackHandler, originalProgressCallbackHandler));
            }

            remove
            {
                Types.ProgressHandler progressCallbackHandler;
                Types.ProgressHandler originalProgressCallbackHandler;

                do
                {
                    originalProgressCallbackHandler = m_progressCallbackHandler;
                    progressCallbackHandler =
                        (Types.ProgressHandler)Delegate.Remove(originalProgressCallbackHandler, value);
                } while (originalProgressCallbackHandler !=
                         System.Threading.Interlocked.CompareExchange(ref m_progressCallbackHandler,
                             progressCallbackHandler, originalProgressCallbackHandler));
            }
        }

        public event EventHandler RecordingStarted
        {
            add
            {
                EventHandler onStarted;
                EventHandler onStartedOriginal;

                do
                {
                    onStartedOriginal = m_recordingStartedHandler;
                    onStarted =
                        (EventHandler)Delegate.Combine(onStartedOriginal, value);
                } while (onStartedOriginal !=
                         System.Threading.Interlocked.CompareExchange(ref m_recordingStartedHandler,
                             onStarted, onStartedOriginal));
            }

            remove
            {
                EventHandler onStarted;
                EventHandler onStartedOriginal;

                do
                {
                    onStartedOriginal = m_recordingStartedHandler;
                    onStarted =
                        (EventHandler)Delegate.Remove(onStartedOriginal, value);
                } while (onStartedOriginal !=
                         System.Threading.Interlocked.CompareExchange(ref m_recordingStartedHandler,
                             onStarted, onStartedOriginal));
            }
        }

        public event EventHandler RecordingStopped
        {
            add
            {
                EventHandler onStopped;
                EventHandler onStoppedOriginal;

                do
                {
                    onStoppedOriginal = m_recordingStoppedHandler;
                    onStopped =
                        (EventHandler)Delegate.Combine(onStoppedOriginal, value);
                } while (onStoppedOriginal !=
                         System.Threading.Interlocked.CompareExchange(ref m_recordingStoppedHandler,
                             onStopped, onStoppedOriginal));
            }

            remove
            {
                EventHandler onStopped;
                EventHandler onStoppedOriginal;

                do
                {
                    onStoppedOriginal = m_recordingStoppedHandler;
                    onStopped =
                        (EventHandler)Delegate.Remove(onStoppedOriginal, value);
                } while (onStoppedOriginal !=
                         System.Threading.Interlocked.CompareExchange(ref m_recordingStoppedHandler,
                             onStopped, onStoppedOriginal));
            }
        }

        /// <summary>
        /// Null means the last start or run produced no error, and CanRecord depends on that.
        /// </summary>
        public string LastRecordingErrorType { get; set; }

        public string LastLocalizedRecordingErrorMessage { get; set; }

        public bool CanRecord 
        {
            get
            {
                if (IsInDesignMode)
                    return true;
                // This is a very simple way to check if the device can record.
                // Because the function have no supported query about this feature.
                // Idea: start a test recording and stop it immediatelly ... :-/
                if (m_device == null)
                    return false;

                // The probe runs only once, and only when nothing is recording. m_nCanRecord is
                // set to 0 first, so a failed probe stays cached as unable to record.
                if (m_nCanRecord < 0 && m_recordingThread == null)
                {
                    m_nCanRecord = 0;
                    m_bIsCanRecordTest = true;
                    LastRecordingErrorType = null;

                    // Start test recording
                    StartTestRecordingAsync(null); 
                    // Stop recording and wait until recording thread stopped!
                    StopRecording(true);

                    // StopRecording(true) has blocked this getter until the worker cleared its
                    // field or the roughly 5-second wait ran out.
                    m_bIsCanRecordTest = false;

                    // The probe counts as passed only if neither the start nor the worker stored
                    // an error key.
                    if (LastRecordingErrorType == null)
                        m_nCanRecord = 1;
                }
                return m_nCanRecord > 0;
            }
        }

        #region Start / Stop Recording
        public void StartTestRecordingAsync(RecordingErrorHandler errorCallback)
        {
            // A running recording is reported as an error straight to the given callback, without
            // touching the worker or the stored callback.
            if (m_recordingThread != null)
            {
                log.Warning("AudioRecordingDevice: Recording already running, test not started");
                LastRecordingErrorType = "Start.Recording";

                string sBusyMessage = Lang._("MusicStudio.AudioRecordingDevice.Error.InternalError.Text", "An error occurred while recording from device '%DEVICENAME%'. Please try another device or API type. If this happens again, ask the user support for further assistance.");
                LastLocalizedRecordingErrorMessage = sBusyMessage.Replace("%DEVICENAME%", Name);

                if (errorCallback != null)
                    errorCallback(this, LastRecordingErrorType, LastLocalizedRecordingErrorMessage);
                return;
            }

            var oProject = AppInfo.GetProjectAs<RecordProject>();

            // A test reuses the current record project's codec when there is one, so it checks the
            // same format a real recording would use; otherwise it falls back to the codec found
            // by the name "MP3".
            if ((oProject != null) && (oProject.Codec != null))
            {
                // save settings
                m_recordingCodec = oProject.Codec;
            }
            else
            {
                // default for test recording is MP3 (is always available, of not the mp3 codec is missing)
                m_recordingCodec = CodecFactory.FindCodecByName("MP3");
            }

            // The callback is wrapped in a new delegate that forwards to it, and the worker's
            // finally block clears it once the run ends.
            m_currentRecordingErrorCallback = errorCallback != null ? new RecordingErrorHandler(errorCallback.Invoke) : null;
               
            // Test mode writes no file: the target stays null and DontAddFile is set.
            m_bIsInTestMode = true;
            m_recordTargetFile = null;
            DontAddFile = true;

            // A refused start reports "Start.Recording" once and drops the callback, because no
            // worker will run to clear it.
            if (!StartRecordingWorker())
            {
                LastRecordingErrorType = "Start.Recording";

                string sMessage = Lang._("MusicStudio.AudioRecordingDevice.Error.InternalError.Text", "An error occurred while recording from device '%DEVICENAME%'. Please try another device or API type. If this happens again, ask the user support for further assistance.");
                LastLocalizedRecordingErrorMessage = sMessage.Replace("%DEVICENAME%", Name);

                if (m_currentRecordingErrorCallback != null)
                {
                    m_currentRecordingErrorCallback(this, LastRecordingErrorType , LastLocalizedRecordingErrorMessage);
                    m_currentRecordingErrorCallback = null;
                }
            }
        }

        public void StartRecordingAsync(RecordingErrorHandler errorCallback)
        {
            var oProject = AppInfo.GetProjectAs<RecordProject>();

            // This becomes a real recording only when there is a record project with a codec;
            // otherwise the codec is cleared, so StartRecordingWorker refuses and the error path
            // below fires.
            if ((oProject != null) && (oProject.Codec != null))
            {
                // save settings
                m_bIsInTestMode = false;

                // The first entry of the codec's FileExtension list is appended to the project's
                // Filename with nothing in between, and FilenameGenerator builds the target Uri
                // from that name inside the project's SelectedFolder.
                string sFilename = oProject.Filename + oProject.Codec.FileExtension[0];
                m_recordTargetFile = FilenameGenerator.Generate(oProject.SelectedFolder, sFilename, true);

                m_recordingCodec = oProject.Codec;

                DontAddFile = false;
            }
            else
            {
                log.Warning("AudioRecordingDevice: Missing Project or codec for recording.");
                m_recordingCodec = null;
            }

            m_currentRecordingErrorCallback = errorCallback != null ? new RecordingErrorHandler(errorCallback.Invoke) : null;
            
            if (!StartRecordingWorker())
            {
                LastRecordingErrorType = "Start.Recording";

                string sMessage = Lang._("MusicStudio.AudioRecordingDevice.Error.InternalError.Text", "An error occurred while recording from device '%DEVICENAME%'. Please try another device or API type. If this happens again, ask the user support for further assistance.");
                LastLocalizedRecordingErrorMessage = sMessage.Replace("%DEVICENAME%", Name);

                if (m_currentRecordingErrorCallback != null)
                {
                    m_currentRecordingErrorCallback(this, LastRecordingErrorType , LastLocalizedRecordingErrorMessage);
                    m_currentRecordingErrorCallback = null;
                }
            }
        }

        /// <summary>
        /// Returns false without changing any state when the device, its Instance handle or the
        /// codec is missing, or when a worker already exists.
        /// </summary>
        private bool StartRecordingWorker()
        {
            if (m_device == null || m_device.Instance == IntPtr.Zero || m_recordingCodec == null)
            {
                log.Warning(string.Format("AudioRecordingDevice: Missing base device or codec for test (Test-Mode: {0})",
                    m_bIsInTestMode.ToString()));
                return false;
            }
            if (m_recordingThread != null)
            {
                log.Warning(string.Format("AudioRecordingDevice: Recording already running (Test-Mode: {0})",
                    m_bIsInTestMode.ToString()));
                return false;
            }

            // Reset the last user error data
            LastRecordingErrorType = null;
            // Clearing the previous error here means that a later null LastRecordingErrorType
            // really belongs to this run.
            LastLocalizedRecordingErrorMessage = null;

            m_bRecordingAborted = false;
            m_recordingThread = new BackgroundWorker();

            if (m_recordingThread == null)
            {
                log.Warning(string.Format("AudioRecordingDevice: Could not create BackgroundWorker (Test-Mode: {0})",
                    m_bIsInTestMode.ToString()));
                return false;
            }

            // Cancellation is not used; stopping goes through m_bRecordingAborted, which the
            // callbacks and the test loop read.
            m_recordingThread.WorkerSupportsCancellation = false;
            m_recordingThread.WorkerReportsProgress = false;
            m_recordingThread.DoWork += m_recordingThread_DoWork;
            m_recordingThread.RunWorkerCompleted += m_recordingThread_RunWorkerCompleted;
            // The change notifications are raised before the worker starts, so bindings already
            // see IsRecording as true.
            OnPropertyChanged("IsRecording");
            OnPropertyChanged("RecordTestButtonText");
            OnPropertyChanged("RecordStartStopButtonText");

            m_recordingThread.RunWorkerAsync();

            return true;
        }

        public bool IsRecording
        {
            get
            {
                if (IsInDesignMode)
                    return true;

                return (m_recordingThread != null);
            }
        }

        /// <summary>
        /// During the CanRecord probe, both texts keep their Start captions even though a worker is
        /// running.
        /// </summary>
        public string RecordTestButtonText
        {
            get
            {
                if (IsRecording && !m_bIsCanRecordTest)
                    return Lang._("MusicStudio.AudioRecordingDevice.TestButtonText.Stop", "Stop Test");
                return Lang._("MusicStudio.AudioRecordingDevice.TestButtonText.Start", "Start Test");
            }
        }

        public string RecordStartStopButtonText
        {
            get
            {
                if (IsRecording && !m_bIsCanRecordTest)
                    return Lang._("MusicStudio.AudioRecordingDevice.ButtonText.Stop", "Stop");
                return Lang._("MusicStudio.AudioRecordingDevice.ButtonText.Start", "Start");
            }
        }

        public double RecordLeftVolume
        {
            get
            {
                if (IsInDesignMode)
                    return 0.5;

                return m_fRecordLeftVolume;
            }
            set
            {
                m_fRecordLeftVolume = value;
                OnPropertyChanged("RecordLeftVolume");
            }
        }

        public double RecordRightVolume
        {
            get
            {
                if (IsInDesignMode)
                    return 0.8;

                return m_fRecordRightVolume;
            }
            set
            {
                m_fRecordRightVolume = value;
                OnPropertyChanged("RecordRightVolume");
            }
        }

        public double RecordSeconds
        {
            get
            {
                if (IsInDesignMode)
                    return 78.25f;

                return m_fRecordSeconds;
            }
            set
            {
                m_fRecordSeconds = value;
                OnPropertyChanged("RecordSeconds");
            }
        }

        /// <summary>
        /// DoWork sets this true on entry and false only after creating the TrackConverter of a
        /// real recording. When the recording ends, true means the written file is deleted and
        /// false means it is added to the project. Dispose sets it true, so a recording stopped
        /// that way is discarded.
        /// </summary>
        public bool DontAddFile { get; set; }

        /// <summary>
        /// Only raises the abort flag; the worker sees it in its callbacks or test loop and ends on
        /// its own. With bWaitUntilStopped, the caller sleeps in 50 ms steps until the worker
        /// clears m_recordingThread. It gives up after 101 steps, about 5 seconds, and the
        /// recording may then still be running.
        /// </summary>
        public void StopRecording(bool bWaitUntilStopped = true)
        {
            if (m_recordingThread == null)
                return;
            log.Info("Stop recording (" + bWaitUntilStopped.ToString() + ")");

            m_bRecordingAborted = true;

            if (bWaitUntilStopped)
            {
                int nTimeout = 0;
                while (m_recordingThread != null)
                {
                    System.Threading.Thread.Sleep(50);
                    nTimeout++;
                    if (nTimeout > 100)
                    { // max. 5 seconds!
                        log.Warning("Stop Recording -> wait timeout");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. Validation failures are thrown as exceptions whose message is
        /// the error key; the catch block turns that key into the localized message, and the
        /// finally block always resets the shared state.
        /// </summary>
        private void m_recordingThread_DoWork(object sender, DoWorkEventArgs e)
        {
            // Starts as true, so an early failure in a real recording never reaches the add-file
            // step.
            DontAddFile = true;
            e.Result = m_bIsInTestMode;

            try
            {
                // RecordingStarted fires before any checks, so a real run that fails validation
                // still produces a started event followed by a stopped event.
                if (!m_bIsInTestMode && m_recordingStartedHandler != null)
                    m_recordingStartedHandler(this,new EventArgs());

                if (m_device == null)
                    throw new Exception("Missing.AudioInDevice");
                if (m_recordingCodec == null)
                    throw new Exception("Missing.RecordingCodec");

                if (m_bIsInTestMode)
                {
                    log.Info("Start recording test");
                }
                else
                {
                    if (m_recordTargetFile == null)
                        throw new Exception("Missing.TargetFileUri");

                    if (m_recordTargetFile.IsEmpty || m_recordTargetFile.IsFolder)
                        throw new Exception("Invalid.TargetFileUri");

                    log.Info("Start recording to: " + m_recordTargetFile.ToString());
                }

                // If the device is already open it is closed first, then reopened with the
                // best-fitting format, and it must report IsOpened afterwards.
                using (var audioFormat = m_device.FindBestFittingAudioFormat(44100, 2, 2))
                {
                    if (audioFormat == null)
                        throw new Exception("No.AudioFormat");

                    if (m_device.IsOpened)
                        m_device.Close();

                    m_device.Open(audioFormat);
                    if (!m_device.IsOpened)
                        throw new Exception("AudioInDevice.NotOpen");

                    m_volumeBuffer[0] = 0.0f;
                    m_volumeBuffer[1] = 0.0f;

                    // The source is built with the codec's sample rate, channel count and bytes
                    // per sample, and the recording and volume callbacks are attached before
                    // recording starts.
                    using (AudioSource source = new AudioSource(m_device,
                        m_recordingCodec.SampleRate, m_recordingCodec.Channels, m_recordingCodec.BytesPerSample))
                    {
                        if (source == null || !source.IsOk)
                            throw new Exception("No.AudioSource");

                        source.SetRecordingCallback(m_recordingCallback);
                        source.SetRecordingVolumeCallback(m_recordingVolumeCallback);

                        TrackConverter oConvert = null;
                        // Only a real recording gets a TrackConverter that writes into the target
                        // file; once it exists, DontAddFile is cleared so the file is kept unless
                        // something sets the flag again.
                        if (!m_bIsInTestMode)
                        {
                            DontAddFile = false;
                            oConvert = new TrackConverter(source, m_recordingCodec,
                                m_recordTargetFile, false);
                            if (oConvert == null)
                                throw new Exception("No.TrackConverter");

                            oConvert.ConvertCallback = m_progressCallback;
                            log.Info("AudioRecordingDevice: Started recording to: " + m_recordTargetFile.ToString());
                        }
                        else
                        {
                            log.Info("AudioRecordingDevice: Started recording test");
                        }

                        m_device.StartRecording();

                        // Execute runs on this thread, with AudioConvertCallbackFunc reporting
                        // whether to continue; a test run has no converter and polls
                        // m_bRecordingAborted every 20 ms.
                        if( oConvert != null )
                        {
                            oConvert.Execute();
                            oConvert = null;
                        }
                        else
                        {
                            while (!m_bRecordingAborted)
                            {
                                System.Threading.Thread.Sleep(20);
                            }
                        }                   

                        e.Result = true;

                        // The meters and elapsed seconds drop back to zero once recording ends.
                        RecordLeftVolume = 0f;
                        RecordRightVolume = 0f;
                        RecordSeconds = 0f;

                        log.Info("AudioRecordingDevice: Stop recording");
                    }

                    if (!m_bIsInTestMode)
                    {
                        // The file is deleted when DontAddFile was set again during the run; a
                        // failed delete is only logged.
                        if (DontAddFile)
                        {
                            // Do not import this file -> delete it (test not completed)
                            try
                            {
                                Peru.System.DeleteFile(m_recordTargetFile);
                            } 
                            catch (Exception e1)
                            {
                                log.Warning(string.Format("AudioRecordingDevice WARNING: Could not delete temp file '{0}'\n" +
                                    "Exception-Type: {1}\nMessage: {2}",
                                    m_recordTargetFile.ToString(), e1.GetType().ToString(), e1.Message));
                            }
                        } 
                        else
                        {
                            // The recording is added through the project's AddFiles with its
                            // parent folder and a one-element path list. A project that isn't
                            // IMusicTracks becomes the "Project.Not.IMusicTracks" error, whose
                            // message says the file itself still exists.
                            var oProject = AppInfo.GetProjectAs<IMusicTracks>();
                            if (oProject == null)
                                throw new Exception("Project.Not.IMusicTracks");

                            var allFiles = new System.Collections.Generic.List<string>();
                            allFiles.Add(m_recordTargetFile.ToString());

                            using (Peru.Uri targetFolder = m_recordTargetFile.ParentFolderURI)
                            {
                                oProject.AddFiles(targetFolder.ToString(), allFiles.ToArray());
                            }
                        }
                    }

                    if (m_device.IsOpened)
                        m_device.Close();
                }
            }
            catch (Exception ex)
            {
                // The exception message is stored as the error key. Access-denied and missing-file
                // exceptions get their messages by type; everything else is matched on the key,
                // and unknown keys show the raw message inside the general text.
                LastRecordingErrorType = ex.Message;

                log.Exception(ex);
                if (ex is UnauthorizedAccessException)
                {
                    string sMessage = Lang._("MusicStudio.AudioRecordingDevice.Error.UnauthorizedAccessException",
                        "Could not record to file '%FILEPATH%', because the access was denied.");
                    LastLocalizedRecordingErrorMessage = sMessage.Replace("%FILEPATH%", Utils.PeruUriToDisplayPath(m_recordTargetFile, true, true));
                }
                else if (ex is FileNotFoundException)
                {
                    LastLocalizedRecordingErrorMessage = Lang._("MusicStudio.AudioRecordingDevice.Error.FileNotFoundException",
                        "Could not record, because a file is missing. Maybe it was deleted or renamed.");
                }
                else
                {
                    switch(ex.Message)
                    {
                        case "Invalid.TargetFileUri":
                            {
                                string sMessage = Lang._("MusicStudio.AudioRecordingDevice.Error.InvalidTargetFile.Text",
                                    "Invalid target file '%FILEPATH%'. Please try again using a proper file path.");
                                LastLocalizedRecordingErrorMessage = sMessage.Replace("%FILEPATH%", Utils.PeruUriToDisplayPath(m_recordTargetFile, true, true));
                                break;
                            }
                        case "No.AudioFormat":
                        case "AudioInDevice.NotOpen":
                            {
                                string sMessage = Lang._("MusicStudio.AudioRecordingDevice.Error.CanNotOpenAudioInDevice.Text",
                                    "Could not open the device '%DEVICENAME%' for recording. Please try another device or API type (not %APINAME%).");
                                sMessage = sMessage.Replace("%DEVICENAME%", Name);
                                LastLocalizedRecordingErrorMessage = sMessage.Replace("%APINAME%", MediaAPI.ToString());
                                break;
                            }
                        case "Project.Not.IMusicTracks":
                            {
                                string sMessage = Lang._("MusicStudio.AudioRecordingDevice.Error.CanNotAddfile.Text",
                                    "Could not add the recorded file '%FILEPATH%'. It won't be displayed in the file list, but the file is available.");
                                LastLocalizedRecordingErrorMessage = sMessage.Replace("%FILEPATH%", Utils.PeruUriToDisplayPath(m_recordTargetFile, true, true));
                                break;
                            }
                        // These internal keys all share the generic message.
                        case "Recording.Stopped.Without.UserAbort":
                        case "Missing.AudioInDevice":
                        case "Missing.RecordingCodec":
                        case "Missing.TargetFileUri":
                        case "No.AudioSource":
                        case "No.TrackConverter":
                            {
                                string sMessage = Lang._("MusicStudio.AudioRecordingDevice.Error.InternalError.Text",
                                    "An error occurred while recording from device '%DEVICENAME%'. Please try another device or API type. If this happens again, ask the user support for further assistance.");
                                LastLocalizedRecordingErrorMessage = sMessage.Replace("%DEVICENAME%", Name);
                                break;
                            }

                        default:
                            {
                                string sMessage = Lang._("MusicStudio.AudioRecordingDevice.Error.GeneralError.Text",
                                    "An error occurred while recording from device '%DEVICENAME%'. The system returned following error description:\n%ERROR_MESSAGE%");
                                sMessage = sMessage.Replace("%DEVICENAME%", Name);
                                LastLocalizedRecordingErrorMessage = sMessage.Replace("%ERROR_MESSAGE%", ex.Message);
                                break;
                            }
                    }
                }

                // The caller's callback, if any, is invoked from the worker thread.
                if (m_currentRecordingErrorCallback != null)
                {
                    m_currentRecordingErrorCallback(this, LastRecordingErrorType , LastLocalizedRecordingErrorMessage);
                }
            }
            finally
            {
                // The cleanup order matters: RecordingStopped is checked against m_bIsInTestMode
                // before that flag is reset, and m_recordingThread is cleared last because a
                // waiting StopRecording returns as soon as it becomes null.
                if(m_recordTargetFile != null)
                    m_recordTargetFile.Dispose();
                m_recordTargetFile = null;

                m_volumeBuffer[0] = 0.0f;
                m_volumeBuffer[1] = 0.0f;

                m_currentRecordingErrorCallback = null;

                if (!m_bIsInTestMode && m_recordingStoppedHandler != null)
                    m_recordingStoppedHandler(this, new EventArgs());

                m_bIsInTestMode = false;
                m_recordingThread = null;
                OnPropertyChanged("IsRecording");
                OnPropertyChanged("RecordTestButtonText");
                OnPropertyChanged("RecordStartStopButtonText");
                log.Info("AudioRecordingDevice: Recording worker finally done");
            }
        }

        /// <summary>
        /// Only logs, because all cleanup already happened in DoWork's finally block.
        /// </summary>
        void m_recordingThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            log.Info("AudioRecordingDevice: Recording worker completed");
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Ignores the progress and stream index; the result is simply whether recording has not
        /// been aborted.
        /// </summary>
        private bool AudioConvertCallbackFunc(double progress, int streamIndex)
        {
            return !m_bRecordingAborted;
        }

        private bool RecordingCallbackFunc(double fPosition)
        {
            // During the CanRecord probe, the first callback sets the abort flag and returns
            // false, ending the run.
            if (m_bIsCanRecordTest)
            {
                m_bRecordingAborted = true;
                return false;
            }

            // With the last update at 0 ms and callbacks every 100 ms, RecordSeconds changes at
            // 300 ms, 600 ms and so on, because 100 and 200 fall short of 250.
            if((DateTime.Now - m_lastRecSecondsUpdateTime).TotalMilliseconds >= RECORD_SECONDS_UPDATE_TIMEOUT)
            {
                m_lastRecSecondsUpdateTime = DateTime.Now;
                RecordSeconds = fPosition;
            }

            // With several subscribers only the last handler's return value counts, and false from
            // it aborts the recording.
            if(m_progressCallbackHandler != null)
            {
                bool bProceed = m_progressCallbackHandler(Types.ProgressType.RECORDING, "", fPosition);
                if (!bProceed)
                    m_bRecordingAborted = true;
            }

            return !m_bRecordingAborted;
        }

        private void RecordingVolumeCallbackFunc(double fLeft, double fRight)
        {
            if (m_bIsCanRecordTest)
                return;

            // Peak hold: left readings of 0.2, 0.6 and 0.3 within one window publish 0.6, after
            // which the buffer restarts at 0.
            m_volumeBuffer[0] = Math.Max(m_volumeBuffer[0],fLeft);
            m_volumeBuffer[1] = Math.Max(m_volumeBuffer[1],fRight);

            if ((DateTime.Now - m_lastRecVolumeUpdateTime).TotalMilliseconds >= VOLUME_UPDATE_TIMEOUT)
            {
                m_lastRecVolumeUpdateTime = DateTime.Now;
                RecordLeftVolume = m_volumeBuffer[0];
                RecordRightVolume = m_volumeBuffer[1];
                m_volumeBuffer[0] = 0.0f;
                m_volumeBuffer[1] = 0.0f;
            }
        }
        #endregion

        #endregion

        #region IDisposable Helpers

        /// <summary>
        /// Sets DontAddFile first, so a real recording that is still running is deleted instead of
        /// added. It then waits up to about 5 seconds for the worker and disposes and clears the
        /// device; a second call skips the device step.
        /// </summary>
        public void Dispose()
        {
            DontAddFile = true;
            StopRecording(true);

            if (m_device != null)
            {
                m_device.Dispose();
                m_device = null;
            }
        }
        #endregion
    }
}
