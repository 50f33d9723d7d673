/*
 * Holds the analysis project's results, one observable list per finding, and chooses which list
 * the shared track view shows. CurrentWorkerAction picks the active step. Its setter switches
 * whether all files may be added and raises change notifications for every dependent property.
 * CreateWorker passes the current action to a new AnalyzeAudioFilesWorker and subscribes to its
 * result event. Result batches are moved onto the UI dispatcher and replayed in order as add or
 * remove operations on the lists. CleanUp empties every list on the UI thread and resets the
 * action to analysis.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using Peru;
using Ash_Lang2.Interop;
using MusicStudio.Classes.Worker;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes.Projects
{
    /// <summary>
    /// Concrete project class to analyze audio files
    /// </summary>
    public class AnalyzeAudioFilesProject : MusicTracksProject
    {
        /// <summary>
        /// The numbering is implicit after the first value, so the members run 0 to 4 in
        /// declaration order.
        /// </summary>
        public enum WorkerActions : int
        {
            ACTION_Analyze = 0,
            ACTION_CorrectFileExtension,
            ACTION_SaveUpdatedFileTags,
            ACTION_CorrectWrongCoverArts,
            ACTION_CorrectWrongSignsInFileTags
        }

        /// <summary>
        /// Analysis is the starting step, and the constructor's doAddAllFiles = true is set to
        /// match it.
        /// </summary>
        protected WorkerActions _currentAction = WorkerActions.ACTION_Analyze;

        /// <summary>
        /// Collection of Tracks with missing tags
        /// </summary>
        protected ObservableCollection<MusicTrack> _tracks_MissingTags = new ObservableCollection<MusicTrack>();

        /// <summary>
        /// Collection of tracks with cover arts with wrong signatures
        /// </summary>
        protected ObservableCollection<MusicTrack> _tracks_TagsWithWrongCovers = new ObservableCollection<MusicTrack>();

        /// <summary>
        /// Collection of tracks with tags which has wrong character set
        /// </summary>
        protected ObservableCollection<MusicTrack> _tracks_TagsWithWrongSigns = new ObservableCollection<MusicTrack>();

        /// <summary>
        /// Collection of tracks which has wrong file extension
        /// </summary>
        protected ObservableCollection<MusicTrack> _tracks_WrongExtension = new ObservableCollection<MusicTrack>();

        /// <summary>
        /// Collection of strings of unsupported files
        /// </summary>
        protected ObservableCollection<String> _unsupported_files = new ObservableCollection<string>();

        /// <summary>
        /// Collection of tracks which are ok
        /// </summary>
        protected ObservableCollection<MusicTrack> _tracks_Ok = new ObservableCollection<MusicTrack>();

        /// <summary>
        /// Ctor
        /// </summary>
        public AnalyzeAudioFilesProject()
        {
            Ash_Inet.AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_ANALYZEAUDIOFILES);
            // Analysis results are plain category lists, so their order is fixed and cannot be
            // rearranged by the user.
            canReorderTracks = false;
            estimateType = EstimateType.NONE;
            // This must stay in step with the initial action, because the CurrentWorkerAction
            // setter only recomputes the flag when the action actually changes.
            doAddAllFiles = true;
        }

        public override void CleanUp()
        {
            // Invoke is synchronous, so the lists are empty before base cleanup runs and before
            // the action is reset. The UI dispatcher is used because these collections back bound
            // views.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                _tracks_MissingTags.Clear();
                _tracks_TagsWithWrongSigns.Clear();
                _tracks_TagsWithWrongCovers.Clear();
                _tracks_Ok.Clear();
                _tracks_WrongExtension.Clear();
                _unsupported_files.Clear();
            }));

            base.CleanUp();
            // The setter returns early if the action is already Analyze. A reset from any other
            // step raises the property notifications, so the view rebinds to the analysis list.
            CurrentWorkerAction = WorkerActions.ACTION_Analyze;
        }

        public override string ID
        {
            get { return "analyzeaudiofiles"; }
        }

        /// <summary>
        /// Get or set the worker action which shall be done
        /// </summary>
        public WorkerActions CurrentWorkerAction
        {
            get { return _currentAction; }
            set {
                // Assigning the same value raises no notifications and leaves doAddAllFiles
                // untouched.
                if (value == _currentAction)
                    return;
                _currentAction = value;
                // Files can only be added freely while analysing. Each correction step works only
                // on the tracks the analysis sorted into its list.
                doAddAllFiles = CurrentWorkerAction == WorkerActions.ACTION_Analyze;
                OnPropertyChanged("DoAddAllFiles");
                OnPropertyChanged("CurrentWorkerAction");
                // These names match the getters that depend on the action: CanEditFileTags,
                // CanChangeTrackList, Tracks and TrackListViewItemStyle. A new action-dependent
                // property needs its own notification here, or bindings keep showing stale values.
                OnPropertyChanged("CanEditFileTags");
                OnPropertyChanged("CanChangeTrackList");
                OnPropertyChanged("Tracks");
                OnPropertyChanged("TrackListViewItemStyle");
            }
        }

        public override IWorker CreateWorker()
        {
            // Each call creates a fresh worker for the action selected at that moment. Changing
            // the action afterwards does not affect a worker already created.
            var worker = new AnalyzeAudioFilesWorker(this, CurrentWorkerAction);
            worker.UpdateAnalyzeProject += new AnalyzeAudioFilesWorker.AnalyzeResultActionHandler(analyzeworker_UpdateAnalyzeProject);
            return worker;
        }

        private void analyzeworker_UpdateAnalyzeProject(System.Collections.Generic.List<AnalyzeAudioFilesWorker.UpdateResultAction> actionList, bool bDoUpdateNow)
        {
            var handler = new AnalyzeAudioFilesWorker.AnalyzeResultActionHandler(DoUpdateAnalyzeProject);

            // When bDoUpdateNow is true the worker thread blocks until the batch is applied on the
            // UI thread. Otherwise the batch is queued and the worker continues at once.
            if(bDoUpdateNow)
                Application.Current.Dispatcher.Invoke(handler, actionList, bDoUpdateNow);
            else
                Application.Current.Dispatcher.BeginInvoke(handler, actionList, bDoUpdateNow);
        }

        private void DoUpdateAnalyzeProject(System.Collections.Generic.List<AnalyzeAudioFilesWorker.UpdateResultAction> actionList, bool bDoUpdateNow)
        {
            // A null batch is ignored. An empty batch simply loops zero times.
            if (actionList == null)
                return ;
            // Actions are applied in list order. A remove index therefore refers to the list as it
            // stands after the earlier actions in the same batch.
            foreach (var action in actionList)
            {
                if (action.ListAction == AnalyzeAudioFilesWorker.UpdateResultAction.ListActions.LIST_ACTION_ADD)
                {
                    var track = action.Object as MusicTrack;
                    // Add actions whose payload is not a MusicTrack are skipped silently.
                    if (track == null)
                        continue;
                    switch (action.TargetList)
                    {
                        case AnalyzeAudioFilesWorker.UpdateResultAction.TargetLists.LIST_ANALYZE:
                            // This is the base tracks collection, the same instance that Tracks
                            // returns during analysis.
                            Tracks_ForAnalysis.Add(track);
                            break;
                        case AnalyzeAudioFilesWorker.UpdateResultAction.TargetLists.LIST_MISSING_TAGS:
                            Tracks_MissingTags.Add(track);
                            break;
                        case AnalyzeAudioFilesWorker.UpdateResultAction.TargetLists.LIST_UNSUPPORTED:
                        case AnalyzeAudioFilesWorker.UpdateResultAction.TargetLists.LIST_MISSING_FILE:
                            // Both unsupported and missing files are stored only as display-path
                            // strings, so no MusicTrack object is kept for them.
                            UnsupportedFiles.Add(Utils.PeruUriToDisplayPath(track.SourceURI, true, true));
                            break;
                        case AnalyzeAudioFilesWorker.UpdateResultAction.TargetLists.LIST_OK:
                            Tracks_Ok.Add(track);
                            break;
                        case AnalyzeAudioFilesWorker.UpdateResultAction.TargetLists.LIST_WRONG_EXTENSION:
                            Tracks_WrongExtension.Add(track);
                            break;
                        case AnalyzeAudioFilesWorker.UpdateResultAction.TargetLists.LIST_WRONG_COVERS_IN_TAGS:
                            Tracks_TagsWithWrongCovers.Add(track);
                            break;
                        case AnalyzeAudioFilesWorker.UpdateResultAction.TargetLists.LIST_WRONG_SIGNS_IN_TAGS:
                            Tracks_TagsWithWrongSigns.Add(track);
                            break;
                    }
                }
                else if (action.ListAction == AnalyzeAudioFilesWorker.UpdateResultAction.ListActions.LIST_ACTION_REMOVE)
                {
                    // For remove actions the payload must be a boxed int. Any other type makes the
                    // cast throw.
                    var index = (int)action.Object;
                    // Out-of-range indices are dropped rather than thrown. Each case below also
                    // checks the upper bound. For example, with 3 items, index 3 is skipped and
                    // index 1 removes the second item.
                    if (index < 0)
                        continue;

                    switch (action.TargetList)
                    {
                        case AnalyzeAudioFilesWorker.UpdateResultAction.TargetLists.LIST_ANALYZE:
                            if (Tracks_ForAnalysis.Count > index)
                                Tracks_ForAnalysis.RemoveAt(index);
                            break;
                        case AnalyzeAudioFilesWorker.UpdateResultAction.TargetLists.LIST_MISSING_TAGS:
                            if (Tracks_MissingTags.Count > index)
                                Tracks_MissingTags.RemoveAt(index);
                            break;
                        case AnalyzeAudioFilesWorker.UpdateResultAction.TargetLists.LIST_UNSUPPORTED:
                            // Missing-file entries share this list, yet LIST_MISSING_FILE has no
                            // remove case. A remove action aimed at it does nothing.
                            if (UnsupportedFiles.Count > index)
                                UnsupportedFiles.RemoveAt(index);
                            break;
                        case AnalyzeAudioFilesWorker.UpdateResultAction.TargetLists.LIST_OK:
                            if (Tracks_Ok.Count > index)
                                Tracks_Ok.RemoveAt(index);
                            break;
                        case AnalyzeAudioFilesWorker.UpdateResultAction.TargetLists.LIST_WRONG_EXTENSION:
                            if (Tracks_WrongExtension.Count > index)
                                Tracks_WrongExtension.RemoveAt(index);
                            break;
                        case AnalyzeAudioFilesWorker.UpdateResultAction.TargetLists.LIST_WRONG_COVERS_IN_TAGS:
                            if (Tracks_TagsWithWrongCovers.Count > index)
                                Tracks_TagsWithWrongCovers.RemoveAt(index);
                            break;
                        case AnalyzeAudioFilesWorker.UpdateResultAction.TargetLists.LIST_WRONG_SIGNS_IN_TAGS:
                            if (Tracks_TagsWithWrongSigns.Count > index)
                                Tracks_TagsWithWrongSigns.RemoveAt(index);
                            break;
                    }
                }
            }
        }

        public override bool CanLeavePage(bool nextPage, Common.IWizardPage page)
        {
            return base.CanLeavePage(nextPage, page);
        }

        public override object TracklistDescription
        {
            get { return Lang._("MusicStudio.Classes.AnalyzeAudioFilesProject.TracklistDescription", "Please add files which will be analyzed."); }
        }

        public override void Load(string baseID)
        {
            /* Nothing to do for this project */
        }

        public override void Store(string baseID)
        {
            /* Nothing to do for this project */
        }

        public override bool CanEditFileTags
        {
            get
            {
                // Tags are editable only in the tag-saving step, which shows the missing-tags
                // list.
                if (CurrentWorkerAction == WorkerActions.ACTION_SaveUpdatedFileTags)
                    return true;
                return false;
            }
        }

        public override bool CanChangeTrackList
        {
            get
            {
                if (CurrentWorkerAction == WorkerActions.ACTION_Analyze)
                    return true;
                return false;
            }
        }

        public override Style TrackListViewItemStyle
        {
            get
            {
                if (CurrentWorkerAction == WorkerActions.ACTION_SaveUpdatedFileTags)
                    return null;
                // The tag-saving step returns null, which leaves the default item style in place.
                // All other steps look up a shared resource, and the as cast yields null if that
                // key holds no Style.
                return Application.Current.Resources["MusicStudio.Style.TrackListViewItem.MinimalFileList"] as Style;
            }

            set
            {
                /* Not supported by this project */
            }
        }

        public ObservableCollection<MusicTrack> Tracks_MissingTags
        {
            get { return _tracks_MissingTags; }
        }

        public ObservableCollection<MusicTrack> Tracks_TagsWithWrongCovers
        {
            get { return _tracks_TagsWithWrongCovers; }
        }

        public ObservableCollection<MusicTrack> Tracks_TagsWithWrongSigns
        {
            get { return _tracks_TagsWithWrongSigns; }
        }

        public ObservableCollection<MusicTrack> Tracks_WrongExtension
        {
            get { return _tracks_WrongExtension; }
        }

        public ObservableCollection<MusicTrack> Tracks_Ok
        {
            get { return _tracks_Ok; }
        }

        /// <summary>
        /// This always returns the base tracks list, whatever the current action. Tracks, by
        /// contrast, switches with the action.
        /// </summary>
        public ObservableCollection<MusicTrack> Tracks_ForAnalysis
        {
            get { return tracks; }
        }

        public override ObservableCollection<MusicTrack> Tracks
        {
            get 
            {
                // Each step shows the list produced for it by the analysis. For example,
                // ACTION_CorrectWrongCoverArts shows the tracks whose cover arts were flagged.
                switch (CurrentWorkerAction)
                {
                    case WorkerActions.ACTION_Analyze:
                        return tracks;
                    case WorkerActions.ACTION_CorrectFileExtension:
                        return _tracks_WrongExtension;
                    case WorkerActions.ACTION_SaveUpdatedFileTags:
                        return _tracks_MissingTags;
                    case WorkerActions.ACTION_CorrectWrongCoverArts:
                        return _tracks_TagsWithWrongCovers;
                    case WorkerActions.ACTION_CorrectWrongSignsInFileTags:
                        return _tracks_TagsWithWrongSigns;
                }
                // This is reached only by an enum value outside the five declared, for example one
                // cast from the integer 5.
                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Gets or sets the unsupported files.
        /// </summary>
        /// <value>The unsupported files.</value>
        public ObservableCollection<string> UnsupportedFiles
        {
            get
            {
                return _unsupported_files;
            }
            set
            {
                // Replacing the instance changes which collection later result batches and CleanUp
                // operate on. Bindings to the old instance are not notified.
                _unsupported_files = value;
            }
        }
    }
}
