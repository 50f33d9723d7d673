/*
 * Keeps a timeline of audio tracks laid out in rows; a track may join a row only if its start–end
 * span touches no other track there. Editing methods change each Track's TrackStart and source
 * start and end times, then put the pieces back into rows and mostly notify listeners through
 * CollectionChanged. Two separate undo stacks hold deep snapshots of the row list and of the cut
 * marker list: callers push a state with CreateUndoPoint or CreateUndoPointCut, and Undo/Redo
 * replace the live list with a fresh copy of the stored one. The two modifier classes at the end,
 * equalizer and fade, describe a linear ramp from StartValue to EndValue over Duration in source
 * time, and can be split in two at a timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using MusicStudio.Dialogs;
using System.Windows;
using System.Timers;

namespace MusicStudio.Classes.Editor
{
    /// <summary>
    /// Row numbers are indexes into m_rowList, starting at 0; GetRowOf and AddTrack use -1 to mean
    /// that no row holds or can take the track.
    /// </summary>
    public class TrackEditorManager
    {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        public delegate void CollectionChangedHandler();
        /// <summary>
        /// Raised by AddTrack when it places a track, and by InsertTrack, DeleteTrack, CutTrack,
        /// CopySelectionDeleteRest, DeleteSelection and all four undo/redo methods, so a view can
        /// rebuild from GetRow or GetTrackList.
        /// </summary>
        public event CollectionChangedHandler CollectionChanged;
        /// <summary>
        /// Outer index is the row number; each inner collection holds that row's tracks in
        /// insertion order, not sorted by time. Undo and Redo replace this whole object, so a row
        /// reference obtained earlier through GetRow then no longer belongs to the editor.
        /// </summary>
        ObservableCollection<ObservableCollection<Track>> m_rowList = new ObservableCollection<ObservableCollection<Track>>();
        /// <summary>
        /// Cut marker timestamps exposed through CutMarkers; they have their own undo stack,
        /// separate from the rows.
        /// </summary>
        List<double> m_pCutMarkers = new List<double>();
        /// <summary>
        /// The constructor, ClearRows and ClearUndoStack create this many rows; optimizeRows can
        /// remove a row, so GetRowCount may later be lower.
        /// </summary>
        int m_maxRowCount = 0;

        public TrackEditorManager(int maxRow)
        {
            m_maxRowCount = maxRow;

            // Both stacks must exist before ClearUndoStack and ClearUndoStackCut run below, since
            // those methods clear and seed them.
            m_UndoStack = new UndoStack<ObservableCollection<ObservableCollection<Track>>>();
            m_UndoStackCutMarks = new UndoStack<List<double>>();

            CopyPasteBuffer = null;

            for (int i = 0; i < m_maxRowCount; i++)
            {
                m_rowList.Add(new ObservableCollection<Track>());
            }

            // Seeds the row stack with a state of empty rows, matching the freshly built
            // m_rowList, so undoing back to the start yields an empty editor.
            ClearUndoStack();
            ClearUndoStackCut();

        }

        /// <summary>
        /// Replaces every row with an empty one; neither undo stack is touched and
        /// CollectionChanged is not raised.
        /// </summary>
        public void ClearRows()
        {
            m_rowList.Clear();

            for (int i = 0; i < m_maxRowCount; i++)
            {
                m_rowList.Add(new ObservableCollection<Track>());
            }
        }

        /// <summary>
        /// adds the track and optimizes the row layout by putting the tracks in different rows to the left
        /// </summary>
        /// <param name="newTrack"></param>
        public int AddTrack(Track newTrack)
        {
            // First row, from row 0 upward, that is empty or overlaps no track; with rows full at
            // the track's time this is -1.
            int index = findRowIndex(newTrack);
            if (index >= 0)
            {
                ObservableCollection<Track> newRow = m_rowList[index];
                newRow.Add(newTrack);
                CollectionChanged();
            }
            else                     
            {
                // Nothing is added on failure and CollectionChanged is not raised; the user only
                // sees a message naming the track's start time.
                MaxRowCountReachedDialog(newTrack.TrackStart);
            }
            return index;
        }
        /// <summary>
        /// inserts the track in the specified row
        /// </summary>
        /// <param name="newTrack"></param>
        /// <param name="insertRow"></param>
        public void InsertTrack(Track newTrack, int insertRow)
        {
            // No overlap check is made here, so the caller decides whether the row has room; an
            // index outside the rows makes the indexer throw.
            ObservableCollection<Track> newRow = m_rowList[insertRow];
            if (newTrack.TrackStart < 0)
            {
                // Clamps a negative start on the caller's own Track object before it joins the
                // row.
                newTrack.TrackStart = 0;
            }
            newRow.Add(newTrack);
            CollectionChanged();
        }

        /// <summary>
        /// Moves a track whose times changed: it is taken out of its row and re-placed in the first
        /// row from the top that has room, so it can move up or down. If AddTrack fails it has
        /// already shown the max-rows message before the track returns to its old row.
        /// </summary>
        public void UpdateTrack(Track track, bool optimize = false)
        {
            int oldRow = GetRowOf(track);
            DeleteTrack(track);
            int startingRow = AddTrack(track);
            if (startingRow < 0)
            {
                // No row has room for the track at its new place, so it goes back into its old row.
                InsertTrack(track, oldRow);
                startingRow = oldRow;
            }
            if (optimize)
            {
                // optimize makes the rows below the track's new row get repacked upward.
                optimizeRows(startingRow);
            }
        }

        /// <summary>
        /// Opens a gap of fSilenceDuration in the selected track's row: later tracks are pushed
        /// right, and if fTimestamp lies strictly inside the track it is split there. The track is
        /// removed first so the shifting loop below does not move it.
        /// </summary>
        public void InsertSilence(Track selectedTrack, double fTimestamp, double fSilenceDuration)
        {
            if (selectedTrack == null)
                return;

            // get the row number of track
            int iRow = this.GetRowOf(selectedTrack);
            DeleteTrack(selectedTrack);

            // End of the selected track after the silence is added; tracks starting at or after
            // its old end are shifted by the silence length.
            double endOfTrack = selectedTrack.TrackEnd + fSilenceDuration;
            // move all tracks behind selected one:
            ObservableCollection<Track> rowList = m_rowList[iRow];
            foreach (Track curTrack in rowList)
            {
                if (curTrack.TrackStart >= selectedTrack.TrackEnd)
                {
                    curTrack.TrackStart += fSilenceDuration;
                }
                // insert distance between tracks so there is no gap between them:
                if (curTrack.TrackStart == endOfTrack)
                {
                    curTrack.TrackStart += TrackConstants.TrackDistance;
                }
            }

            // if timestamp is inside track, cut it and move 2nd half backward to end of 1st half and silence
            if (selectedTrack.TrackStart < fTimestamp && fTimestamp < selectedTrack.TrackEnd)
            {
                // CutAt gets the silence length as its second argument; the returned back part is
                // null-checked and both parts go back into the original row with InsertTrack.
                Track trackBack = selectedTrack.CutAt(fTimestamp, fSilenceDuration);

                InsertTrack(selectedTrack, iRow);
                if (trackBack != null)
                    InsertTrack(trackBack, iRow);
            }
            else
                InsertTrack(selectedTrack, iRow);
        }

        /// <summary>
        /// Splits the track at fTimestamp and restarts the remainder at fStartNewTrack, skipping
        /// the audio that would have played in between, so the gap sounds silent. Both parts go
        /// through AddTrack, so each may land in any row or fail with the max-rows message.
        /// </summary>
        public void ReplaceWithSilence(Track selectedTrack, double fTimestamp, double fStartNewTrack)
        {
            if (selectedTrack == null)
                return;

            // get the row number of track
            int iRow = this.GetRowOf(selectedTrack);
            DeleteTrack(selectedTrack);

            Track newTrack = (Track)selectedTrack.Clone();
            double selectedTrackDuration = fTimestamp - selectedTrack.TrackStart;
            // The front part keeps the source from its start up to fTimestamp; e.g. start 10,
            // source 0 to 30 and fTimestamp 15 leave source 0 to 5.
            selectedTrack.SourceEndTime = selectedTrack.SourceStartTime + selectedTrackDuration;
            newTrack.TrackStart = fStartNewTrack;

            double distanceBetweenFirstAndNewTrack = newTrack.TrackStart - selectedTrack.TrackEnd;
            // The back part's source is advanced by the timeline gap after the front part. If the
            // front part ends at 15 and fStartNewTrack is 20, the gap is 5 and the back part's
            // source starts at 5 + 5 = 10.
            newTrack.SourceStartTime = selectedTrack.SourceEndTime + distanceBetweenFirstAndNewTrack;

            AddTrack(selectedTrack);
            AddTrack(newTrack);
        }
        

        /// <summary>
        /// Splits every track in every row at each marker that lies strictly inside it, keeping all
        /// parts in the same row. Tracks are handled as clones, so the original Track objects leave
        /// the rows. CollectionChanged is not raised.
        /// </summary>
        public void TrackSplitter(List<double> cutMarkers)
        {
            foreach (ObservableCollection<Track> row in m_rowList)
            {
                // Count is taken before the loop because parts are appended to the same row.
                int rowCount = row.Count;
                for (int i = 0; i < rowCount; i++)
                {
                    // Parts are appended at the end, so the front track is always the next
                    // original one.
                    Track oldTrack = row[0];
                    row.Remove(oldTrack);

                    Track partTrack = (Track)oldTrack.Clone();

                    foreach (double cutMarker in cutMarkers)
                    {
                        double markerTimestamp = cutMarker;

                        // With the test at 193 this skips markers outside the track or on its
                        // edges, so a cut happens only when TrackStart < marker < TrackEnd.
                        if (partTrack.TrackEnd < markerTimestamp)
                        {
                            continue;
                        }

                        if (partTrack.TrackStart >= markerTimestamp)
                        {
                            continue;
                        }

                        if (markerTimestamp >= partTrack.TrackEnd)
                        {
                            continue;
                        }

                        // The part before the marker stays in partTrack and joins the row; the
                        // back part, if any, is tested against the remaining markers.
                        Track backTrack = partTrack.CutAt(markerTimestamp, 0);
                        row.Add(partTrack);  // add the part in front of the cut
                        if (backTrack != null)
                            partTrack = backTrack;  // take the part which is behind the cut and use it on the next loop for further cutting
                        else
                            partTrack = null;
                    }
                    // add the last part
                    if (partTrack != null)
                        row.Add(partTrack);
                }
                foreach (Track track in row)
                {
                    // Every track in the row, parts included, is set to start at 0; no overlap
                    // check is made here.
                    track.TrackStart = 0;
                }
            }
        }

        /// <summary>
        /// copies the tracks inside the range
        /// </summary>
        /// <param name="selectedTracks"></param>
        /// <param name="selectedRange"></param>
        /// <returns></returns>
        public List<Track> CopyTrack(List<Track> selectedTracks, Range selectedRange)
        {
            if (selectedTracks == null)
            {
                return null;
            }
            List<Track> copyList = new List<Track>();
            
            // go through all tracks in selectedTracks (only selected tracks)
            foreach (Track track in selectedTracks)
            {
                // only copy the selected part of the selected tracks
                Track clonedTrack = (Track)track.Clone();

                double fCutStart = 0;
                // Example: range 10 to 14 and a track starting at 8 with source 0 to 20. The 2
                // seconds before the range move the source start to 2, and cutEndTime becomes 2 +
                // 4 - 0 = 6, so the copy covers source 2 to 6.
                double durationBeforeTrackStart = selectedRange.From - track.TrackStart;
                if (durationBeforeTrackStart > 0)
                {
                    clonedTrack.SourceStartTime += durationBeforeTrackStart;
                }
                else
                {
                    // Track starts inside the range. Example: start 12, range 10 to 14, fCutStart
                    // 2, so cutEndTime is 0 + 4 - 2 = 2 and the copy covers source 0 to 2.
                    fCutStart += durationBeforeTrackStart * -1;
                }

                double cutEndTime = clonedTrack.SourceEndTime;
                cutEndTime = clonedTrack.SourceStartTime + (selectedRange.To - selectedRange.From) - fCutStart;
                // The end is only shortened, never extended past the track's own source end.
                if (cutEndTime <= clonedTrack.SourceEndTime)
                {
                    clonedTrack.SourceEndTime = cutEndTime;
                }
                copyList.Add(clonedTrack);
            }

            return copyList;
        }

        /// <summary>
        /// Pastes the tracks after the selectedTrack in the same row or in the first row which has enougth space for all tracks.
        /// </summary>
        /// <param name="selectedTrack"></param>
        /// <param name="insertTracks"></param>
        /// <param name="selectedRows"></param>
        /// <returns></returns>
        public bool PasteTrack(Track selectedTrack, double fInsertTimestamp, List<Track> insertTracks, List<int> selectedRows)
        {
            if (insertTracks == null)
            {
                return false;
            }
            if (selectedRows.Count == 0)
            {
                return false;
            }
            if (selectedTrack != null) // some track is selected
            {
                int rowNum = GetRowOf(selectedTrack);
                if (rowNum < 0)
                {
                    return false;
                }
                // Sum of all pasted durations; the gap opened in the row is this plus two
                // TrackDistance. Durations 3 and 2 give a gap of 5 + 2 * TrackDistance.
                double maxInsertedLength = 0;
                foreach (Track track in insertTracks)
                {
                    maxInsertedLength += track.Duration;
                }

                ObservableCollection<Track> row = m_rowList[rowNum];

                // Pasting only works when the timestamp lies within the selected track, edges
                // included; otherwise false is returned and nothing is changed.
                if (selectedTrack.TrackStart <= fInsertTimestamp && fInsertTimestamp <= selectedTrack.TrackEnd)
                {
                    // move all following tracks back
                    foreach (Track rowTrack in row)
                    {
                        if (rowTrack.TrackStart > fInsertTimestamp)
                        {
                            // shift all tracks in this row to the right:
                            rowTrack.TrackStart += maxInsertedLength + (2 * TrackConstants.TrackDistance);
                        }
                    }

                    // Splits the selected track at the timestamp, with the gap length as second
                    // argument; the back part goes back into the same row.
                    Track backTrack = selectedTrack.CutAt(fInsertTimestamp, maxInsertedLength + (2 * TrackConstants.TrackDistance));
                    if (backTrack != null)
                    {
                        InsertTrack(backTrack, rowNum);
                    }

                    // Pasted tracks follow one TrackDistance after the shortened selected track
                    // and then sit end to end, each starting at the previous one's TrackEnd.
                    double fNextStart = selectedTrack.TrackEnd + TrackConstants.TrackDistance;

                    foreach (Track track in insertTracks)
                    {
                        track.TrackStart = fNextStart;
                        InsertTrack(track, rowNum);
                        fNextStart = track.TrackEnd;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // insert at first selected row
                int rowNum = selectedRows[0];
                // take all tracks of the row
                var row = GetRow(rowNum);
                double fNextStart = fInsertTimestamp;

                foreach (Track track in insertTracks)
                {
                    track.TrackStart = fNextStart;
                    // if this track fits in this row:
                    if (fitInRow(track, row))
                    {
                        InsertTrack(track, rowNum);
                    }
                    else // track doesn't fitt in the defined row, find space elsewhere:
                    {
                        // A track that overlaps in the chosen row keeps its start time but may go
                        // to any row with room. On failure the method returns false, and tracks
                        // already pasted stay where they are.
                        int newRow = AddTrack(track);
                        if (newRow < 0)
                        {
                            return false;
                        }
                    }
                    // Next start is this track's start plus its duration plus TrackDistance.
                    // Timestamp 10 with durations 3 and 2 gives starts 10 and 13 + TrackDistance.
                    fNextStart += track.Duration + TrackConstants.TrackDistance;
                }
            }
            return true;
        }
        /// <summary>
        /// Cuts the tracks and closes the gap between the tracks. 
        /// <remarks>Also returns the cut out tracks.</remarks>
        /// </summary>
        /// <param name="selectedTracks"></param>
        /// <param name="selectedRange"></param>
        /// <returns></returns>
        public List<Track> CutTrack(List<Track> selectedTracks, Range selectedRange)
        {
            List<Track> cutTrackList = new List<Track>();
            if (selectedTracks != null)
            {
                int row = GetRowOf(selectedTracks[0]);
                if (row < 0)
                {
                    return null;
                }
                foreach (Track track in selectedTracks)
                {
                    // DeleteTrack removes each selected track from whichever row holds it, but all
                    // pieces are later inserted into the first track's row.
                    DeleteTrack(track);
                }
                Track lastInSelection = findLastSelectedTrack(selectedTracks);
                // Example: range 10 to 14 gives cutDuration 4 - TrackDistance. Row tracks starting
                // after the latest-ending selected track move left by that amount.
                double cutDuration = selectedRange.To - selectedRange.From - TrackConstants.TrackDistance;
                foreach (Track rowTrack in m_rowList[row])
                {
                    if (rowTrack.TrackStart > lastInSelection.TrackEnd)
                    {
                        rowTrack.TrackStart -= cutDuration;
                    }
                }
                Track cutTrack = null;

                // sort list by ascending start timestamp
                selectedTracks.Sort(delegate(Track track1, Track track2)
                {
                    if (track1.TrackStart == track2.TrackStart)
                        return 0;
                    else if (track1.TrackStart < track2.TrackStart)
                        return -1;
                    else
                        return 1;

                }
                 );

                foreach (Track track in selectedTracks)
                {
                    Track firstTrack = track;

                    // Reference comparison: only the selected track with the greatest TrackEnd can
                    // keep a part after the range.
                    if (firstTrack == lastInSelection)
                    {
                        Track secondTrack = (Track)firstTrack.Clone();
                        cutTrack = (Track)firstTrack.Clone();
                        double restDuration = selectedRange.From - firstTrack.TrackStart;
                        if (restDuration > 0)
                        {
                            // Example: start 6, source 0 to 20, range 10 to 14, so restDuration is
                            // 4. The front keeps source 0 to 4 and the cut piece is source 4 to 8.
                            // The back part starts TrackDistance after the front and its source
                            // begins at 4 + (4 - TrackDistance).
                            firstTrack.SourceEndTime = firstTrack.SourceStartTime + restDuration;
                            cutTrack.SourceStartTime = firstTrack.SourceEndTime;
                            cutTrack.SourceEndTime = cutTrack.SourceStartTime + (selectedRange.To - selectedRange.From);
                            secondTrack.TrackStart = firstTrack.TrackEnd + TrackConstants.TrackDistance;
                            secondTrack.SourceStartTime = firstTrack.SourceEndTime + cutDuration;
                            // Zero-length parts are dropped rather than inserted.
                            if (firstTrack.Duration > 0)
                            {
                                InsertTrack(firstTrack, row);
                            }
                            if (secondTrack.Duration > 0)
                            {
                                InsertTrack(secondTrack, row);
                            }
                        }
                        else
                        {
                            // The range starts at or before the track, so nothing stays in front:
                            // the cut piece runs from the track's source start for To - TrackStart
                            // seconds. The rest resumes TrackDistance after range.From.
                            cutTrack.SourceEndTime = cutTrack.SourceStartTime + (selectedRange.To - cutTrack.TrackStart);
                            secondTrack.TrackStart = selectedRange.From + TrackConstants.TrackDistance;
                            secondTrack.SourceStartTime = cutTrack.SourceEndTime;
                            if (secondTrack.Duration > 0)
                            {
                                InsertTrack(secondTrack, row);
                            }
                        }
                    }
                    else
                    {
                        // For the other tracks only a front part before range.From is kept. The
                        // cut piece keeps the clone's source end, so it holds everything after
                        // range.From. If the range starts at or before such a track, none of it
                        // goes back into the row.
                        cutTrack = (Track)firstTrack.Clone();
                        double restDuration = selectedRange.From - firstTrack.TrackStart;
                        if (restDuration > 0)
                        {
                            firstTrack.SourceEndTime = firstTrack.SourceStartTime + restDuration;
                            cutTrack.SourceStartTime = firstTrack.SourceEndTime;
                            if (firstTrack.Duration > 0)
                            {
                                InsertTrack(firstTrack, row);
                            }
                        }
                    }
                    cutTrackList.Add(cutTrack);
                }
            }
            CollectionChanged();
            return cutTrackList;
        }

        /// <summary>
        /// Returns the track with the greatest TrackEnd; on a tie the earlier one in the list wins,
        /// and an empty list gives null.
        /// </summary>
        private Track findLastSelectedTrack(List<Track> selectedTracks)
        {
            Track lastTrack = null;
            foreach (Track track in selectedTracks)
            {
                if (lastTrack == null)
                {
                    lastTrack = track;
                }
                else
                {
                    if (lastTrack.TrackEnd < track.TrackEnd)
                    {
                        lastTrack = track;
                    }
                }
            }
            return lastTrack;
        }
        /// <summary>
        /// Copies all selected tracks, deletes the rest of all rows and returns the cutted track
        /// </summary>
        /// <param name="selectedTrack"></param>
        /// <param name="selectedRange"></param>
        /// <returns></returns>
        public List<Track> CopySelectionDeleteRest(Track selectedTrack, Range selectedRange)
        {
            List<Track> deletedTracks = new List<Track>();
            Track selectionTrack = null;
            if (selectedTrack != null)
            {
                int row = GetRowOf(selectedTrack);
                DeleteTrack(selectedTrack);

                selectionTrack = (Track)selectedTrack.Clone();

                // cut off the end
                double durationBeforeRange = selectedRange.From - selectedTrack.TrackStart;

                // Example: start 6, source 0 to 20, range 10 to 14. The original keeps source 0 to
                // 4, and the selection gets source 4 to 8 at timeline position 10.
                selectedTrack.SourceEndTime = selectedTrack.SourceStartTime + durationBeforeRange;

                selectionTrack.SourceStartTime = selectedTrack.SourceEndTime;
                selectionTrack.SourceEndTime = selectionTrack.SourceStartTime + (selectedRange.To - selectedRange.From);
                selectionTrack.TrackStart = selectedRange.From;

                InsertTrack(selectionTrack, row);
            }
            deletedTracks.Add(selectionTrack);
            CollectionChanged();
            return deletedTracks;
        }

        /// <summary>
        /// Set to null by the constructor; callers fill it with copied or cut tracks for a later
        /// paste.
        /// </summary>
        public List<Track> CopyPasteBuffer { get; set; }

        /// <summary>
        /// Gives each paste its own Track objects, since PasteTrack changes the tracks it is given
        /// and puts them into rows. The buffer must be set first; a null buffer makes the foreach
        /// throw.
        /// </summary>
        public List<Track> CloneCopyPasteBuffer()
        {
            List<Track> TempBuffer = new List<Track>();

            foreach (Track tr in CopyPasteBuffer)
            {
                TempBuffer.Add((Track)tr.Clone());
            }
            return TempBuffer;
        }

        /// <summary>
        /// Removes the track from every row that contains it, matched by the collection's Contains
        /// and Remove. Returns true even when no row held it; only null gives false.
        /// </summary>
        public bool DeleteTrack(Track track)
        {
            if (track == null)
            {
                return false;
            }
            // go through all rows
            for (int i = 0; i < m_rowList.Count; i++)
            {
                ObservableCollection<Track> row = m_rowList[i];
                // find the track
                if (row.Contains(track))
                {
                    row.Remove(track);
                }
            }
            CollectionChanged();
            return true;
        }
        /// <summary>
        /// Single-track form: does nothing when the track is in no row, otherwise deletes the range
        /// from that track in its row.
        /// </summary>
        public void DeleteSelection(Track track, Range range)
        {
            List<Track> trackList = new List<Track>();
            trackList.Add(track);
            List<int> selectedRows = new List<int>();
            int row = GetRowOf(track);
            if (row < 0)
            {
                return;
            }
            selectedRows.Add(row);
            DeleteSelection(trackList, range, selectedRows);
        }

        /// <summary>
        /// Removes the range from each selected track that lies in one of selectedRows, matched by
        /// its current row. Tracks that follow in the row are not shifted. Returns false only for a
        /// null or empty selection or no rows.
        /// </summary>
        public bool DeleteSelection(List<Track> selectedTracks, Range selectedRange, List<int> selectedRows)
        {
            if (selectedTracks == null)
            {
                return false;
            }
            if (selectedTracks.Count <= 0)
            {
                return false;
            }
            if (selectedRows.Count <= 0)
            {
                return false;
            }
            double cutDuration = selectedRange.To - selectedRange.From - TrackConstants.TrackDistance;

            Track secondTrack = null;
            // sort list by ascending start timestamp
            selectedTracks.Sort(delegate(Track track1, Track track2)
            {
                if (track1.TrackStart == track2.TrackStart)
                    return 0;
                else if (track1.TrackStart < track2.TrackStart)
                    return -1;
                else
                    return 1;
            }
             );

            foreach (int row in selectedRows)
            {
                foreach (Track selectedTrack in selectedTracks)
                {
                    int selectedTrackRow = GetRowOf(selectedTrack);
                    if (selectedTrackRow != row)
                    {
                        continue;
                    }
                    DeleteTrack(selectedTrack);
                    Track cutTrack = selectedTrack;
                    Track lastTrack = (Track)cutTrack.Clone();
                    // end of source track:
                    secondTrack = (Track)cutTrack.Clone();
                    // Seconds between the track start and the range start; positive means part of
                    // the track lies in front of the range.
                    double beforeRange = selectedRange.From - cutTrack.TrackStart;
                    if (beforeRange > 0)
                    {
                        cutTrack.SourceEndTime = cutTrack.SourceStartTime + beforeRange;
                        secondTrack.SourceStartTime = cutTrack.SourceEndTime;
                        secondTrack.SourceEndTime = secondTrack.SourceStartTime + (selectedRange.To - selectedRange.From);
                    }
                    else
                    {
                        secondTrack.SourceEndTime = secondTrack.SourceStartTime + (selectedRange.To - secondTrack.TrackStart);
                    }

                    if (beforeRange > 0)
                    {
                        // Example: range 10 to 14, track start 6, source 0 to 20. The front keeps
                        // source 0 to 4. The remainder is placed cutDuration (4 - TrackDistance)
                        // after the front's end, with source from 4 + cutDuration.
                        lastTrack.TrackStart = cutTrack.TrackEnd + cutDuration;
                        lastTrack.SourceStartTime = cutTrack.SourceEndTime + cutDuration;
                        if (cutTrack.Duration > 0)
                        {
                            InsertTrack(cutTrack, row);
                        }
                        if (lastTrack.Duration > 0)
                        {
                            InsertTrack(lastTrack, row);
                        }
                    }
                    else
                    {
                        // Range starts at or before the track: secondTrack stands for the deleted
                        // piece, and the rest resumes right at its end in both timeline and source
                        // time.
                        lastTrack.TrackStart = secondTrack.TrackEnd;
                        lastTrack.SourceStartTime = secondTrack.SourceEndTime;
                        if (lastTrack.Duration > 0)
                        {
                            InsertTrack(lastTrack, row);
                        }
                    }
                }
            }
            CollectionChanged();
            return true;
        }
        /// <summary>
        /// Adds a fade modifier to the track. With both volumes left negative (the default), the
        /// fade is derived from how the range meets the track's start or end. Otherwise a fixed
        /// fade with the given volumes is used, even if only one of them is negative.
        /// </summary>
        public void FadeSelection(Track track, Range selectedRange, double startVolume = -1, double endVolume = -1)
        {
            if (track == null)
            {
                return;
            }

            if (startVolume < 0 && endVolume < 0)
            {
                // Range covers the track start and ends inside it: a fade-in from the track's
                // source start. Example: range 8 to 12 and track start 10 give duration 2 and
                // start value (10 - 8) / 4 = 0.5, ramping to 1.
                if (selectedRange.From <= track.TrackStart && track.TrackStart <= selectedRange.To && selectedRange.To <= track.TrackEnd)
                {
                    TrackModifierFade fade = new TrackModifierFade();
                    fade.Timestamp = track.SourceStartTime;
                    fade.Duration = selectedRange.To - track.TrackStart;
                    fade.StartValue = (track.TrackStart - selectedRange.From) / (selectedRange.To - selectedRange.From) * (1) + 0.0;
                    fade.EndValue = 1.0;
                    track.TrackModifier.Add(fade);
                }

                // Range starts inside the track and covers its end: a fade-out. If the fade-in
                // test also held, both fades are added.
                if (selectedRange.From <= track.TrackEnd && track.TrackEnd <= selectedRange.To && track.TrackStart <= selectedRange.From)
                {
                    TrackModifierFade fade = new TrackModifierFade();
                    fade.Timestamp = track.SourceStartTime + (selectedRange.From - track.TrackStart);
                    fade.Duration = track.TrackEnd - selectedRange.From + 0.05;
                    fade.StartValue = 1.0;
                    // Example: range 18 to 22 and track end 20 give duration 2.05 and end value 1
                    // - 2.05 / 4 = 0.4875.
                    fade.EndValue = fade.Duration / (selectedRange.To - selectedRange.From) * (-1.0) + 1;
                    track.TrackModifier.Add(fade);
                    return;
                }
            }
            else  // fixed start/stop volume for fading
            {
                TrackModifierFade fade = new TrackModifierFade();
                // The fade starts at the source position of range.From and spans the whole range;
                // the range is not checked against the track's bounds.
                fade.Timestamp = track.SourceStartTime + (selectedRange.From - track.TrackStart);
                fade.Duration = selectedRange.To - selectedRange.From;
                fade.StartValue = startVolume;
                fade.EndValue = endVolume;
                track.TrackModifier.Add(fade);
            }
        }

        /// <summary>
        /// Starting at startingRow, empties the next row and re-adds its tracks through
        /// UpdateTrack, which places each in the first row from the top with room, so tracks move
        /// up. The first empty row met is removed and the walk stops, so the row count can drop
        /// below m_maxRowCount.
        /// </summary>
        private void optimizeRows(int startingRow)
        {
            for (int i = startingRow; i < m_rowList.Count; i++)
            {
                ObservableCollection<Track> row = m_rowList[i];
                if (row.Count == 0)
                {
                    m_rowList.Remove(row);
                    return;
                }
                else if (i + 1 < m_rowList.Count)
                {
                    ObservableCollection<Track> nextRow = m_rowList[i + 1];
                    ObservableCollection<Track> copyOfNextRow = new ObservableCollection<Track>(nextRow);
                    nextRow.Clear();
                    foreach (Track track in copyOfNextRow)
                    {
                        UpdateTrack(track);
                    }
                }
            }
        }

        public int GetRowCount()
        {
            return m_rowList.Count;
        }
        /// <summary>
        /// Returns the live row collection, not a copy; an index outside the rows makes the indexer
        /// throw.
        /// </summary>
        public ObservableCollection<Track> GetRow(int index)
        {
            return m_rowList[index];
        }
        /// <summary>
        /// Flattened in row order, row 0 first; the collection is new but the Track objects are the
        /// editor's own.
        /// </summary>
        public ObservableCollection<Track> GetTrackList()
        {
            // initialize collection
            ObservableCollection<Track> editorTrackList = new ObservableCollection<Track>();
            // go through all rows
            for (int i = 0; i < m_rowList.Count; i++)
            {
                ObservableCollection<Track> row = m_rowList[i];
                // add all tracks of this row
                for (int j = 0; j < row.Count; j++)
                {
                    editorTrackList.Add(row[j]);
                }
            }
            return editorTrackList;
        }
        /// <summary>
        /// Rebuilds the flattened list on each call.
        /// </summary>
        public int TrackCount()
        {
            return GetTrackList().Count;
        }

        /// <summary>
        /// Index of the first row containing the track, or -1.
        /// </summary>
        public int GetRowOf(Track track)
        {
            // go through all rows
            for (int i = 0; i < m_rowList.Count; i++)
            {
                ObservableCollection<Track> row = m_rowList[i];
                // find the track
                if (row.Contains(track))
                {
                    return i;   // found it, stop
                }
            }
            return -1; // track not found
        }


        /// <summary>
        /// Returns true if the track fits in the row of the sourceTrack.
        /// </summary>
        /// <param name="sourceTrack"></param>
        /// <param name="track"></param>
        /// <returns></returns>
        public bool FitsInRow(Track sourceTrack, Track track)
        {
            // get the row of the sourceTrack
            int rowIndex = GetRowOf(sourceTrack);
            if (rowIndex < 0)
            {
                return false;
            }
            ObservableCollection<Track> row = m_rowList[rowIndex];
            for (int i = 0; i < row.Count; i++)
            {
                Track curTrack = row[i];
                if (curTrack == sourceTrack)
                {
                    continue;
                }
                if (CheckTracksOverlap(curTrack, track))
                {
                    return false;
                }
            }
            return true;

        }
        /// <summary>
        /// Returns true if the moveTrack fits in the row with the index switchRowIndex.
        /// </summary>
        /// <param name="sourceTrack"></param>
        /// <param name="moveTrack"></param>
        /// <param name="switchRowIndex"></param>
        /// <returns></returns>
        public bool FitsInSwitchRow(Track sourceTrack, Track moveTrack, int switchRowIndex)
        {
            if (switchRowIndex < 0)
            {
                return false;
            }
            ObservableCollection<Track> row = m_rowList[switchRowIndex];
            for (int i = 0; i < row.Count; i++)
            {
                Track curTrack = row[i];
                if (curTrack == sourceTrack)
                {
                    continue;
                }
                if (CheckTracksOverlap(curTrack, moveTrack))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the index of the first row that is empty or has space for the track, or -1.
        /// </summary>
        /// <param name="track"></param>
        /// <returns></returns>
        private int findRowIndex(Track track)
        {
            // go through all rows
            for (int i = 0; i < m_rowList.Count; i++)
            {
                ObservableCollection<Track> row = m_rowList[i];
                // An empty row is accepted before any overlap test; fitInRow would accept it too.
                if (row.Count == 0)
                {
                    return i;
                }
                if (fitInRow(track, row))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// True when no track in the list overlaps; an empty list gives true.
        /// </summary>
        private bool fitInRow(Track track, ObservableCollection<Track> trackList)
        {
            // goes through all tracks
            for (int i = 0; i < trackList.Count; i++)
            {
                Track curTrack = trackList[i];
                if (CheckTracksOverlap(curTrack, track))
                {
                    // track fitts not in row, return false
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Treats both spans as closed intervals, so touching endpoints count as overlap: 0 to 10
        /// and 10 to 15 overlap, 0 to 10 and 10.1 to 15 do not. The four tests catch either span
        /// containing an endpoint of the other.
        /// </summary>
        public bool CheckTracksOverlap(Track track1, Track track2)
        {
            double x1 = track1.TrackStart;
            double x2 = track1.TrackEnd;
            double y1 = track2.TrackStart;
            double y2 = track2.TrackEnd;
            if (x1 <= y1 && y1 <= x2)
            {
                return true;
            }
            if (x1 <= y2 && y2 <= x2)
            {
                return true;
            }
            if (y1 <= x1 && x1 <= y2)
            {
                return true;
            }
            if (y1 <= x2 && x2 <= y2)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shows the localized max-rows message with the timestamp written as hours, minutes and
        /// seconds. Fractions are cut off, not rounded.
        /// </summary>
        public void MaxRowCountReachedDialog(double timestamp)
        {
            double fullSeconds = Math.Round(timestamp, 2);

            int hours = 0;
            int mins = 0;
            int secs = 0;

            // secs holds the seconds:
            secs = (int)(fullSeconds % 60);
            fullSeconds /= 60;
            // min holds the minutes:
            mins = (int)(fullSeconds % 60);
            fullSeconds /= 60;
            // h holds the hours
            hours = (int)(fullSeconds);

            TimeSpan t = new TimeSpan(hours, mins, secs);

            // Each text is looked up by key, and the second argument is used when no translation
            // exists.
            string caption = Ash_Lang2.Interop.Lang.@_("MusicStudio.EditTracksPage.OverMaxRow.Caption", "Could not add file");
            string Line1 = Ash_Lang2.Interop.Lang.@_("MusicStudio.EditTracksPage.OverMaxRow.Message", "The maximum number of rows has been reached. Could not be added your file on %TIMESTAMP%").Replace("%TIMESTAMP%", string.Format("{0}", t));
            MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, caption, Line1, false);

        }
        #region Undo / Redo

        /// <summary>
        /// Drops all stored row states and pushes one with m_maxRowCount empty rows as the new
        /// base.
        /// </summary>
        internal void ClearUndoStack()
        {
            m_UndoStack.Clear();
            ObservableCollection<ObservableCollection<Track>> rows = new ObservableCollection<ObservableCollection<Track>>();

            for (int i = 0; i < m_maxRowCount; i++)
            {
                rows.Add(new ObservableCollection<Track>());
            }
            m_UndoStack.PushState(rows);
        }

        /// <summary>
        /// Deep copy: each Track is cloned, so stored snapshots and live rows never share Track
        /// objects.
        /// </summary>
        private ObservableCollection<ObservableCollection<Track>> copyRowList(ObservableCollection<ObservableCollection<Track>> rowList)
        {
            ObservableCollection<ObservableCollection<Track>> newRowList = new ObservableCollection<ObservableCollection<Track>>();
            for (int i = 0; i < rowList.Count; i++)
            {
                ObservableCollection<Track> newTrackRow = new ObservableCollection<Track>();
                newRowList.Add(newTrackRow);
                ObservableCollection<Track> tracks = rowList[i];

                foreach (Track track in tracks)
                {
                    newTrackRow.Add((Track)track.Clone());
                }
            }
            return newRowList;
        }

        /// <summary>
        /// use this to load a project
        /// </summary>
        /// <param name="rowList"></param>
        public void LoadManagerRowListFromSavedProject(ObservableCollection<ObservableCollection<Track>> rowList)
        {
            for (int i = 0; i < rowList.Count; i++)
            {
                ObservableCollection<Track> tracks = rowList[i];

                foreach (Track track in tracks)
                {
                    m_rowList[i].Add(track);

                }

            }

        }

        /// <summary>
        /// Stores a clone of the current rows as a new state on the row undo stack.
        /// </summary>
        public void CreateUndoPoint()
        {
            m_UndoStack.PushState(copyRowList(m_rowList));
        }

        UndoStack<ObservableCollection<ObservableCollection<Track>>> m_UndoStack;

        public void Undo()
        {
            ObservableCollection<ObservableCollection<Track>> tmpRowList;

            tmpRowList = m_UndoStack.Undo();
            if (tmpRowList != null)
            {
                // The restored state is copied again, so later edits to the live rows cannot
                // change what the stack holds. A null result leaves the rows unchanged.
                m_rowList = copyRowList(tmpRowList);
            }

            CollectionChanged();
        }

        public void Redo()
        {
            ObservableCollection<ObservableCollection<Track>> tmpRowList;
            tmpRowList = m_UndoStack.Redo();
            if (tmpRowList != null)
            {
                m_rowList = copyRowList(tmpRowList);
            }

            CollectionChanged();
        }

        public bool CanDoRedo
        {
            get
            {
                return m_UndoStack.CanDoRedo;
            }
        }

        public bool CanDoUndo
        {
            get
            {
                return m_UndoStack.CanDoUndo;
            }
        }

        #endregion

        #region CutMarkers Undo/Redo
        /// <summary>
        /// Drops all marker states and pushes an empty list as the base state.
        /// </summary>
        internal void ClearUndoStackCut()
        {
            m_UndoStackCutMarks.Clear();
            m_UndoStackCutMarks.PushState(new List<double>());
        }

        /// <summary>
        /// The getter hands out the live list; the setter replaces it without pushing an undo
        /// point.
        /// </summary>
        public List<double> CutMarkers
        {
            get { return m_pCutMarkers; }
            set { m_pCutMarkers = value; }
        }

        /// <summary>
        /// New list with the same values, so stored states and the live list stay independent.
        /// </summary>
        private List<double> copyCutMarksList(List<double> cutMarks)
        {
            List<double> newCutMarkList = new List<double>();

            foreach (double cutMark in cutMarks)
            {
                newCutMarkList.Add(cutMark);
            }

            return newCutMarkList;
        }

        public void CreateUndoPointCut()
        {
            m_UndoStackCutMarks.PushState(copyCutMarksList(m_pCutMarkers));
        }
        UndoStack<List<double>> m_UndoStackCutMarks;

        /// <summary>
        /// Restores the previous marker state as a copy. CollectionChanged is raised even though
        /// only markers change.
        /// </summary>
        public void UndoCut()
        {
            List<double> tmpCutMarks;
            tmpCutMarks = m_UndoStackCutMarks.Undo();
            if (tmpCutMarks != null)
            {
                m_pCutMarkers = copyCutMarksList(tmpCutMarks);
            }

            CollectionChanged();
        }

        public void RedoCut()
        {
            List<double> tmpCutMarks;
            tmpCutMarks = m_UndoStackCutMarks.Redo();
            if (tmpCutMarks != null)
            {
                m_pCutMarkers = copyCutMarksList(tmpCutMarks);
            }

            CollectionChanged();
        }

        public bool CanDoRedoCut
        {
            get
            {
                return m_UndoStackCutMarks.CanDoRedo;
            }
        }

        public bool CanDoUndoCut
        {
            get
            {
                return m_UndoStackCutMarks.CanDoUndo;
            }
        }
        #endregion
    }

    #region instant pocessing classes

    public class TrackModifierEqualizer : ITrackModifier
    {
        /// <summary>
        /// Ten gain values, all zero unless a constructor or DBValues supplies an array.
        /// </summary>
        double[] m_aDBvalues = new double[10];
        /// <summary>
        /// -1 is what the parameterless and dbValues-only constructors leave here.
        /// </summary>
        int m_nPresetFilterIndex = -1;

        public TrackModifierEqualizer()
        {
        }

        public TrackModifierEqualizer(double[] dbValues)
        {
            // Stores the caller's array reference, so later changes to that array are seen here.
            m_aDBvalues = dbValues;
            m_nPresetFilterIndex = -1;
            this.Timestamp = 0;
        }

        public TrackModifierEqualizer(double[] dbValues, int presetFilterIndex)
        {
            m_aDBvalues = dbValues;
            m_nPresetFilterIndex = presetFilterIndex;
            this.Timestamp = 0;
        }

        public double[] DBValues
        {
            get { return m_aDBvalues; }
            set { m_aDBvalues = value; }
        }

        public int PresetFilter
        {
            get { return m_nPresetFilterIndex; }
            set { m_nPresetFilterIndex = value; }
        }

        /// <summary>
        /// Splits the ramp at a timestamp strictly inside it: this object keeps the front and the
        /// returned one covers the rest. Otherwise null is returned and nothing changes. A
        /// zero-length ramp always returns null, so the division below never sees a zero prevDur.
        /// </summary>
        public ITrackModifier CutAt(double fAtTimeStamp)
        {
            if (this.Timestamp >= fAtTimeStamp || this.Timestamp + this.Duration <= fAtTimeStamp)
            {
                return null;
            }
            TrackModifierEqualizer newMod = (TrackModifierEqualizer)this.Clone();
            newMod.Timestamp = fAtTimeStamp;

            double prevDur = this.Duration;
            this.Duration = fAtTimeStamp - this.Timestamp;
            newMod.Duration -= this.Duration;

            // The value at the cut is interpolated linearly. A ramp from 0 to 1 over 10 starting
            // at 5, cut at 8, keeps 0 to 0.3 over 3; the back part starts at 8 and goes from 0.3
            // to 1 over 7.
            this.EndValue = (this.Duration / prevDur) * (this.EndValue - this.StartValue) + this.StartValue;
            newMod.StartValue = this.EndValue;

            return newMod;
        }

        #region ITrackModifier Members

        public double Timestamp { get; set; }

        public double Duration { get; set; }

        public double StartValue
        {
            get;
            set;
        }

        public double EndValue
        {
            get;
            set;
        }

        public object Clone()
        {
            // The clone refers to the same DBValues array, so changing an element through either
            // object is seen by both.
            return new TrackModifierEqualizer() { StartValue = this.StartValue, EndValue = this.EndValue, Duration = this.Duration, Timestamp = this.Timestamp, DBValues = this.DBValues, PresetFilter = this.PresetFilter };
        }

        #endregion
    }

    public class TrackModifierFade : ITrackModifier
    {
        /// <summary>
        /// Full-volume ramp from silence, starting at the track's source start.
        /// </summary>
        public static TrackModifierFade createFadeInModifier(double fDuration, Track parentTrack)
        {
            TrackModifierFade fade = new TrackModifierFade();
            fade.StartValue = 0;
            fade.EndValue = 1;
            fade.Duration = fDuration;
            fade.Timestamp = parentTrack.SourceStartTime;
            return fade;
        }

        public static TrackModifierFade createFadeOutModifier(double fDuration, Track parentTrack)
        {
            TrackModifierFade fade = new TrackModifierFade();
            fade.StartValue = 1;
            fade.EndValue = 0;
            fade.Duration = fDuration;
            // Placed so it ends Duration seconds into the track's source. Example: source start 5,
            // track duration 20 and fade 3 give timestamp 22, ending at 25.
            fade.Timestamp = parentTrack.SourceStartTime + (parentTrack.Duration - fDuration);
            return fade;
        }

        /// <summary>
        /// Same split rule as the equalizer. A ramp from 1 to 0 over 4 starting at 0, cut at 1,
        /// keeps 1 to 0.75 over 1; the back part goes from 0.75 to 0 over 3.
        /// </summary>
        public ITrackModifier CutAt(double fAtTimeStamp)
        {
            if (this.Timestamp >= fAtTimeStamp || this.Timestamp + this.Duration <= fAtTimeStamp)
            {
                return null;
            }
            TrackModifierFade newMod = (TrackModifierFade)this.Clone();
            newMod.Timestamp = fAtTimeStamp;

            double prevDur = this.Duration;
            this.Duration = fAtTimeStamp - this.Timestamp;
            newMod.Duration -= this.Duration;

            this.EndValue = (this.Duration / prevDur) * (this.EndValue - this.StartValue) + this.StartValue;
            newMod.StartValue = this.EndValue;

            return newMod;
        }


        #region ITrackModifier Members

        public double Timestamp { get; set; }

        public double Duration { get; set; }

        public double StartValue
        {
            get;
            set;
        }

        public double EndValue
        {
            get;
            set;
        }

        public object Clone()
        {
            return new TrackModifierFade() { StartValue = this.StartValue, EndValue = this.EndValue, Duration = this.Duration, Timestamp = this.Timestamp };
        }
        #endregion
    }

    #endregion
}
