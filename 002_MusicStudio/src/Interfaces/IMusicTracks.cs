/*
 * Contract for a project's track list: adding files asynchronously with cancel, the track
 * collection, load and finish events, capability flags, total duration, size estimates and list
 * styling.
 */
using System;
using MusicStudio.Classes;
using System.Collections.ObjectModel;
using System.Windows;

namespace MusicStudio.Interfaces
{
    public interface IMusicTracks
    {
        bool IsAddingFiles { get; }
        /// <summary>
        /// Progress can be followed through IsAddingFiles and TrackLoaded; AddFilesFinished is
        /// raised at the end, and CancelAddFilesProgress stops the run.
        /// </summary>
        void AddFiles(string rootURI, string[] files);
        void CancelAddFilesProgress();

        ObservableCollection<MusicTrack> Tracks { get; }

        event Types.TrackLoaded TrackLoaded;
        event EventHandler<AddFilesFinishedEventArgs> AddFilesFinished;

        bool CanEditFileTags { get; }
        bool CanChangeTrackList { get; }
        bool DoAddAllFiles { get; }

        int CompleteDuration { get; }
        /// <summary>
        /// EstimatedSize is read together with EstimateType, which states how the size was
        /// estimated; updateEstimatedSize recomputes it.
        /// </summary>
        long EstimatedSize { get; }
        EstimateType EstimateType { get; }
        
        bool CanReorderTracks { get; }

        Style TrackListViewItemStyle { get; }

        object TracklistDescription { get; }

        void updateEstimatedSize();
    }
}
