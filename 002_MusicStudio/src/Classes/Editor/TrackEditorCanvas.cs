/*
 * Draws and edits a multi-row audio timeline in WPF: each row shows its tracks as peak waveforms
 * over a time grid, with a selection, a player marker and cut markers on top. Mouse handlers turn
 * the pointer's x into seconds through the horizontal zoom factor and the view start. They then
 * change the selection, drag a cut marker or, once the button has been held for a moment, drag a
 * clone of a track to a new start and row. Tracks, rows and the cut marker list live in the
 * TrackEditorManager, while the canvas keeps view, hover and drag state and redraws after each
 * change. OnRender paints the layers in a fixed order and adds or removes the floating track tool
 * control over the hovered track, and listeners hear of changes through PropertyChanged and
 * ScrollbarRangeChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Timers;
using System.Windows.Threading;

namespace MusicStudio.Classes.Editor
{
    /// <summary>
    /// Canvas that draws the track rows, time grid, selection and cut markers of the editor.
    /// </summary>
    internal class TrackEditorCanvas : Canvas, INotifyPropertyChanged
    {
        private Brush m_hoverTrackBrush;

        /// <summary>
        /// Name raised through PropertyChanged after every mouse-up and every button click inside
        /// the canvas, so listeners reread SelectionRange.
        /// </summary>
        public static readonly string SelectionRangePropertyName = "SelectionRange";

        private Brush m_moveTrackBrush;
        private Brush m_selectedTrackBrush;
        /// <summary>
        /// Visible time window in seconds: From is the timestamp at pixel 0 and To is From plus the
        /// width in pixels divided by m_fZoomFactorX. Every pixel-to-time conversion in drawing and
        /// hit testing is taken relative to From.
        /// </summary>
        private Range m_currentViewRange = new Range();
        private Brush m_solidColorBrush;
        /// <summary>
        /// Vertical scale, half of one row's height: under this scale an amplitude of 1 reaches the
        /// top or bottom edge of the row. The size handler and each waveform painter set it again,
        /// so it follows the current height.
        /// </summary>
        private double m_fZoomFactorY = 100.0;
        /// <summary>
        /// One PropertyChangedEventArgs per property name, reused by firePropertyChanged instead of
        /// allocating on every event.
        /// </summary>
        private readonly Dictionary<string, PropertyChangedEventArgs> _propertyChangedArgsCache = new Dictionary<string, PropertyChangedEventArgs>();
        /// <summary>
        /// Current selection in seconds. While the mouse drags, From can be above To;
        /// fixSelectionRange swaps them, and mouse-up and the public getter call it before handing
        /// the range on.
        /// </summary>
        private Range m_selectionRange = new Range();
        private Pen m_backgroundGridPen;
        private Brush m_backgroundColorBrush;
        private Brush m_areaSelectionBrush;
        /// <summary>
        /// Zoom levels of the time grid, filled once by initGridGeneratorTypes and searched in list
        /// order by getGridGenerator.
        /// </summary>
        private List<GridGeneratorType> m_gridGeneratorTypes;
        private Pen m_linePen;
        private Pen m_thickLinePen;
        /// <summary>
        /// Horizontal zoom in pixels per second, kept between 0.17 and 500 by clipZoomFactorX; the
        /// start value 1.0 puts one second on one pixel.
        /// </summary>
        private double m_fZoomFactorX = 1.0;
        /// <summary>
        /// Tracks that overlap the selection in the selected rows, cleared and rebuilt by
        /// updateTracksInSelectionList on each mouse move and mouse-up and painted highlighted by
        /// drawSelectedTrack.
        /// </summary>
        private List<Track> m_TracksInSelectionRange = new List<Track>();
        /// <summary>
        /// Row indices the selection covers. A drag across rows makes it a contiguous run from
        /// checkAllSelectedRows, and getSelectedRowHeight sorts it in place.
        /// </summary>
        private List<int> m_selectedRows = new List<int>();
        /// <summary>
        /// m_selectedTrack is the track hit on mouse-down; m_moveTrack is a clone of it whose
        /// TrackStart follows the mouse and is only copied back on mouse-up; m_hoverTrack is
        /// cleared by each drawTracks pass and set to the track under the pointer.
        /// </summary>
        private Track m_selectedTrack;
        private Track m_moveTrack;
        private Track m_hoverTrack;
        /// <summary>
        /// Set when the track tool control must be rebuilt at the next render, after a committed
        /// move, after a zoom or when the control reports a change; OnRender clears it after
        /// rebuilding or removing the control.
        /// </summary>
        private bool m_refreshTrackToolControl;
        /// <summary>
        /// Row where the current press started; mouse moves select every row from it to the row
        /// under the pointer.
        /// </summary>
        private int m_firstSelectedRow = -1;
        /// <summary>
        /// Cursor time at the previous step of a track move, so each mouse move shifts the clone
        /// only by the distance since then.
        /// </summary>
        private double m_selectedTrackDownPos = 0;
        /// <summary>
        /// Cut markers are identified by their value, and -1 means none. m_fSelectedCutMarker is
        /// the marker whose grabber was hit, m_fMoveCutMarker its dragged position while a drag
        /// runs, and m_fDeleteCutMarker the marker whose delete icon is under the pointer.
        /// </summary>
        private double m_fSelectedCutMarker = -1;
        private double m_fMoveCutMarker = -1;
        private double m_fDeleteCutMarker = -1;
        /// <summary>
        /// True by default: track selection, moving, hover outlines and the tool control stay off
        /// until a host sets it to false.
        /// </summary>
        private bool m_onlySingleRow = true;
        private TrackEditorManager m_trackManager;
        private TrackEditorManager.CollectionChangedHandler m_collectionChangedEvent;
        private Pages.Editor.TrackToolControl m_trackToolControl;
        /// <summary>
        /// Started on each mouse-down; its Elapsed handler decides whether the held button starts a
        /// track move.
        /// </summary>
        private System.Timers.Timer m_moveTimer;
        /// <summary>
        /// Set only by the move timer; while true, mouse moves shift m_moveTrack instead of
        /// changing the selection, and mouse-up commits the move.
        /// </summary>
        private bool m_trackMoveable;

        /// <summary>
        /// Raised with the visible span in seconds and the end of the longest track, so a host
        /// scrollbar can size its thumb and its range.
        /// </summary>
        internal delegate void ScrollbarRangeChangedEventHandler(TrackEditorCanvas sender, double fVirtualSize, double fMax);
        internal event ScrollbarRangeChangedEventHandler ScrollbarRangeChanged;

        private delegate string TextForTimestampHandler(double fTimestamp);

        /// <summary>
        /// One zoom level of the time grid, chosen when m_fZoomFactorX lies strictly between
        /// FromFactor and ToFactor: thin lines every GridLineSpacing seconds, labelled lines every
        /// TextSpacing seconds, with TextForTimestamp turning a label's time into text.
        /// </summary>
        private class GridGeneratorType
        {
            public double FromFactor { get; set; }
            public double ToFactor { get; set; }
            public double GridLineSpacing { get; set; }
            public double TextSpacing { get; set; }
            public TextForTimestampHandler TextForTimestamp { get; set; }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// Builds the brushes and pens, the grid levels and the track manager, then wires the
        /// mouse, size and routed click handlers. Brushes and pens are frozen, which makes them
        /// read-only so WPF can share them without watching them for changes.
        /// </summary>
        public TrackEditorCanvas()
        {
            m_solidColorBrush = new SolidColorBrush(Colors.White);
            m_solidColorBrush.Opacity = 0.75;
            m_solidColorBrush.Freeze();

            m_hoverTrackBrush = new SolidColorBrush(Colors.White);
            m_hoverTrackBrush.Opacity = 0.8;
            m_hoverTrackBrush.Freeze();

            m_moveTrackBrush = new SolidColorBrush(Colors.Orange);
            m_moveTrackBrush.Opacity = 0.6;
            m_moveTrackBrush.Freeze();

            m_selectedTrackBrush = new SolidColorBrush(Color.FromRgb(70, 170, 255));
            m_selectedTrackBrush.Opacity = 0.8;
            m_selectedTrackBrush.Freeze();

            m_backgroundColorBrush = new SolidColorBrush(Colors.White);
            m_backgroundColorBrush.Opacity = 0.05;
            m_backgroundColorBrush.Freeze();

            m_areaSelectionBrush = new SolidColorBrush(Color.FromRgb(255, 243, 165));
            m_areaSelectionBrush.Opacity = 0.2;
            m_areaSelectionBrush.Freeze();

            m_playSelectionBrush = new SolidColorBrush(Color.FromRgb(140, 232, 255));
            m_playSelectionBrush.Freeze();

            m_cutSelectionBrush = new SolidColorBrush(Color.FromRgb(0, 100, 255));
            m_cutSelectionBrush.Freeze();

            m_cutSelectionHoverBrush = new SolidColorBrush(Color.FromRgb(0, 175, 255));
            m_cutSelectionHoverBrush.Freeze();

            m_selectionLineBrush = new SolidColorBrush(Colors.White);
            m_selectionLineBrush.Opacity = 1;
            m_selectionLineBrush.Freeze();

            Brush gridBrush = new SolidColorBrush(Colors.White);
            gridBrush.Opacity = 0.1;
            gridBrush.Freeze();
            m_backgroundGridPen = new Pen(gridBrush, 1);
            m_backgroundGridPen.Freeze();

            m_thickLinePenBrush = new SolidColorBrush(Colors.White);
            m_thickLinePenBrush.Opacity = 0.3;
            m_thickLinePenBrush.Freeze();
            m_thickLinePen = new Pen(m_thickLinePenBrush, 1.0);
            m_thickLinePen.Freeze();

            m_linePen = new Pen(m_solidColorBrush, 1.0);

            // Zero keeps the player marker hidden, because drawPlayerMarker draws nothing for a
            // value of 0.
            PlayerMarker = 0;

            initGridGeneratorTypes();

            // One row by default; three rows when the current project is an EditTracksProject and
            // three-track support is switched on.
            int nRowCount = 1;

            if (AppInfo.GetProjectAs<Projects.EditTracksProject>() != null && AppInfo.Features.EditThreeTrackSupport)
            {
                nRowCount = 3;
            }

            m_trackManager = new TrackEditorManager(nRowCount);
            // The handler is kept in a field so that the finalizer can remove the very same
            // delegate instance.
            m_collectionChangedEvent = new TrackEditorManager.CollectionChangedHandler(this.m_trackManager_CollectionChanged);
            m_trackManager.CollectionChanged += this.m_collectionChangedEvent;

            SizeChanged += new System.Windows.SizeChangedEventHandler(this.EditorControl_SizeChanged);
            Loaded += new RoutedEventHandler(this.EditorControl_Loaded);
            MouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.EditorControl_MouseWheel);
            MouseMove += new MouseEventHandler(TrackEditorCanvas_MouseMove);
            MouseEnter += new MouseEventHandler(TrackEditorCanvas_MouseEnter);
            MouseLeave += new MouseEventHandler(TrackEditorCanvas_MouseLeave);
            MouseLeftButtonDown += new MouseButtonEventHandler(TrackEditorCanvas_MouseLeftButtonDown);
            MouseLeftButtonUp += new MouseButtonEventHandler(TrackEditorCanvas_MouseLeftButtonUp);
            // Click events from buttons in child elements, such as the track tool control, bubble
            // up to the canvas and are answered with a selection change notice.
            AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(TrackToolControl_Click));
            SnapsToDevicePixels = true;

            m_linePen = new Pen(m_solidColorBrush, 1.0);
            m_linePen.Freeze();
            m_trackMoveable = false;

            // Fires 500 ms after a press. With AutoReset it repeats every 500 ms until mouse-up
            // stops it or the Elapsed handler starts a move.
            m_moveTimer = new System.Timers.Timer(500);

            // Elapsed is subscribed only with more than one row or with three-track support off,
            // so a single-row editor with that support on runs the timer without ever making a
            // track movable.
            if (nRowCount > 1 || !AppInfo.Features.EditThreeTrackSupport)
            {
                m_moveTimer.AutoReset = true;
                m_moveTimer.Elapsed += m_moveTimer_Elapsed;
            }
        }

        /// <summary>
        /// Removes the canvas's handler from the manager's CollectionChanged when the object is
        /// finalized.
        /// </summary>
        ~TrackEditorCanvas()
        {
            if( m_trackManager != null )
            {
                m_trackManager.CollectionChanged -= this.m_collectionChangedEvent;
            }
        }

        /// <summary>
        /// With no SynchronizingObject set, this runs on a thread-pool thread. A move is allowed
        /// when the selection is still a point or spans at most 2 pixels of time, 0.2 s at zoom 10.
        /// A wider drag means the user is selecting, and the timer keeps ticking without effect
        /// until mouse-up.
        /// </summary>
        private void m_moveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {

            double diff = m_selectionRange.To - m_selectionRange.From;
            double val = getVirtualPositionFromPixel(2);

            if (diff < 0) diff *= -1;

            if (m_selectionRange.IsPoint || diff <= val)
            {
                m_moveTimer.Stop();
                m_trackMoveable = true;

                // Cursor and redraw belong to the UI thread, so they are posted to the dispatcher
                // instead of being changed from the timer thread.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    this.Cursor = Cursors.Hand;
                    this.InvalidateVisual();
                }));
            }
        }

       /// <summary>
       /// Order matters: the grabber and delete-icon tests run before the edge test, so the cursor
       /// checkMouseInResizeMode sets is the one left showing. Each press restarts the move timer,
       /// clears the selected rows and rebuilds them from the row under the pointer.
       /// </summary>
       private void TrackEditorCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            m_moveTimer.Start();
            m_fSelectedCutMarker = -1;

            m_selectedRows.Clear();

            // A hit on a grabber sets m_fSelectedCutMarker. Copying it into m_fMoveCutMarker
            // starts a marker drag, and the press time is the origin for the step offsets in
            // moveSelectedCutMarker.
            if (checkIsMoveIconClick() >= 0)
            {
                m_fMoveCutMarker = m_fSelectedCutMarker;
                m_fSelectedCutMarkerDownPos = getTimestampUnderMouseCursor();
            }

            int checkMouseInDelete;

            checkMouseInDelete = checkIsDeleteCutMarkerVisible();

            // 1 means the pointer is on a marker's delete icon: the marker is removed from the
            // manager's list at once and an undo point is recorded for cuts.
            switch (checkMouseInDelete)
            {
                case 1:
                    CutMarkers.Remove(m_fDeleteCutMarker);
                    m_trackManager.CreateUndoPointCut();
                    m_fDeleteCutMarker = -1;
                    break;
                case 0:
                    break;
            }

            int resizeMode;

            resizeMode = checkMouseInResizeMode();

            // 0 starts a fresh point selection at the cursor. -1 means the From edge was grabbed:
            // the old To becomes the fixed end and the new end sits at the cursor, e.g. 10..20
            // pressed at 10.1 gives 20..10.1, reordered to 10.1..20 below. +1 keeps the range so
            // the following moves drag To.
            switch (resizeMode)
            {
                case 0:
                    m_selectionRange.From = getTimestampUnderMouseCursor();
                    m_selectionRange.To = m_selectionRange.From;
                    break;
                case -1:
                    m_selectionRange.From = m_selectionRange.To;
                    m_selectionRange.To = getTimestampUnderMouseCursor();
                    break;
                case 1:
                    break;
            }

            // In multi-row mode the track under the pointer becomes the selected track and is
            // cloned for a possible move. A press on empty space clears the selected and cloned
            // track and removes the tool control.
            if(!OnlySingleRow)
            {
                Track track = findTrackOnMousePosition();

                if (track != null)
                {
                    if (this.m_selectedTrack == null || track != this.m_selectedTrack)
                    {
                        m_selectedTrack = track;
                    }

                    m_selectedTrackDownPos = getTimestampUnderMouseCursor();
                    this.m_moveTrack = (Track)track.Clone();
                }
                else
                {
                    if (this.m_selectedTrack != null)
                    {
                        this.m_selectedTrack = null;
                    }

                    if (this.m_moveTrack != null)
                    {
                        this.m_moveTrack = null;
                    }

                    if (this.m_trackToolControl != null)
                    {
                        Children.Remove(m_trackToolControl);
                        this.m_trackToolControl = null;
                    }
                }
            }

            fixSelectionRange();

            // Row under the pointer, or -1 over the header, a gap or below the last row; it starts
            // the selected-row list and becomes the anchor for drags across rows.
            int i = getTracksEditorRowIndex(Mouse.GetPosition(this).Y);
            if (i >= 0 && !m_selectedRows.Contains(i))
            {
                m_selectedRows.Add(i);
                m_firstSelectedRow = i;
            }

            InvalidateVisual();
        }

        /// <summary>
        /// Stops the move timer, finishes a track move or a cut-marker drag, orders the selection
        /// and tells listeners it changed, then rebuilds the tracks in the selection and redraws.
        /// </summary>
        private void TrackEditorCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_moveTimer.Stop();

            // A finished move leaves the selection as a point at the drop position, not the range
            // the drag would otherwise have built.
            if (m_trackMoveable)
            {
                m_selectionRange.From = getTimestampUnderMouseCursor();
                m_selectionRange.To = m_selectionRange.From;
            }

            fixSelectionRange();
            firePropertyChanged(SelectionRangePropertyName);

            if(m_trackToolControl != null)
            {
                m_trackToolControl.SelectionRange = m_selectionRange;
            }

            // The move is committed only if the manager accepts the clone's start in the row under
            // the pointer. The original is then removed, given the clone's TrackStart, inserted
            // into that row and an undo point is recorded. A refused drop just discards the clone.
            if (m_selectedTrack != null && m_moveTrack != null && m_trackMoveable)
            {
                int row = getTracksEditorRowIndex(Mouse.GetPosition(this).Y);
                if (m_trackManager.FitsInSwitchRow(m_selectedTrack, m_moveTrack, row))
                {
                    m_trackManager.DeleteTrack(m_selectedTrack);
                    m_selectedTrack.TrackStart = m_moveTrack.TrackStart;
                    m_trackManager.InsertTrack(m_selectedTrack, row);
                    m_trackManager.CreateUndoPoint();
                    m_refreshTrackToolControl = true;
                }
                m_moveTrack = null;
            }

            m_trackMoveable = false;
            m_bCutMarkerMoved = false;

            // A value above 0 means a grabber was hit on mouse-down. The marker is found by exact
            // value in the manager's list and replaced in place, with the dragged position clamped
            // between 1 and the first track's Duration, so a drag to 0.4 stores 1.
            // m_bCutMarkerMoved then tells IsMoveCutMarker callers that a marker moved.
            if (m_fSelectedCutMarker > 0)
            {
                List<double> cutMarker = m_trackManager.CutMarkers;

                for (int i = 0; i < cutMarker.Count; i++)
                {
                    double marker = cutMarker[i];
                    if (marker == m_fSelectedCutMarker)
                    {
                        if (m_fMoveCutMarker < 1)
                        {
                            m_fMoveCutMarker = 1;
                        }

                        if (m_fMoveCutMarker > m_trackManager.GetTrackList()[0].Duration)
                        {
                            m_fMoveCutMarker = m_trackManager.GetTrackList()[0].Duration;
                        }

                        cutMarker[i] = m_fMoveCutMarker;
                        m_trackManager.CreateUndoPointCut();
                        m_bCutMarkerMoved = true;
                        break;
                    }
                }

                // The drag state is reset whether or not a matching marker was found, so the next
                // press starts clean.
                m_fMoveCutMarker = -1;
                m_fSelectedCutMarkerDownPos = 0;
            }

            updateTracksInSelectionList();

            InvalidateVisual();
        }

        /// <summary>
        /// Swaps the ends so From is not greater than To, e.g. 12..4 becomes 4..12; equal ends are
        /// left alone.
        /// </summary>
        private void fixSelectionRange()
        {
            if (m_selectionRange.From > m_selectionRange.To)
            {
                double from = m_selectionRange.From;
                m_selectionRange.From = m_selectionRange.To;
                m_selectionRange.To = from;
            }
        }

        /// <summary>
        /// A track counts when it contains To, contains From, or lies wholly inside the range, all
        /// with inclusive bounds. For 10..20, a track 18..30 counts through To, 5..12 through From
        /// and 12..15 by lying inside, while 21..25 does not. A range checks every selected row; a
        /// point checks only one row.
        /// </summary>
        private void updateTracksInSelectionList()
        {
            this.m_TracksInSelectionRange.Clear();

            if (!m_selectionRange.IsPoint)
            {
                foreach (int rowSelectedID in m_selectedRows)
                {
                    if (rowSelectedID >= 0)
                    {
                        ObservableCollection<Track> row = m_trackManager.GetRow(rowSelectedID);
                        foreach (Track track in row)
                        {
                            if ((track.TrackStart <= m_selectionRange.To && track.TrackEnd >= m_selectionRange.To) ||
                                (track.TrackStart <= m_selectionRange.From && track.TrackEnd >= m_selectionRange.From) ||
                                (track.TrackStart >= m_selectionRange.From && track.TrackEnd <= m_selectionRange.To))
                            {
                                m_TracksInSelectionRange.Add(track);
                            }
                        }
                    }
                }
            }
            else
            {
                // In multi-row mode with no track selected, the track found by getTrackInSelection
                // becomes the selected one; without one the list stays empty.
                if (this.m_selectedTrack == null && !this.m_onlySingleRow)
                {
                    Track trackInSelection = getTrackInSelection();
                    if (trackInSelection == null)
                    {
                        return;
                    }
                    this.m_selectedTrack = trackInSelection;
                }

                // Single-row mode always uses row 0; otherwise the selected track's row is used,
                // and a negative row leaves the list empty.
                int rowSelected = -1;
                if (this.m_onlySingleRow)
                {
                    rowSelected = 0;
                }
                else
                {
                    rowSelected = m_trackManager.GetRowOf(this.m_selectedTrack);
                }
                
                if (rowSelected < 0)
                {
                    return;
                }

                ObservableCollection<Track> row = m_trackManager.GetRow(rowSelected);

                foreach (Track track in row)
                {
                    if ((track.TrackStart <= m_selectionRange.To && track.TrackEnd >= m_selectionRange.To) ||
                                  (track.TrackStart <= m_selectionRange.From && track.TrackEnd >= m_selectionRange.From) ||
                                  (track.TrackStart >= m_selectionRange.From && track.TrackEnd <= m_selectionRange.To))
                    {
                        m_TracksInSelectionRange.Add(track);
                    }
                }
            }
        }

        /// <summary>
        /// Searches only the row under the pointer and returns the earliest-starting track whose
        /// start or end lies strictly inside SelectionRange. It returns null when the pointer is on
        /// no row or no track qualifies.
        /// </summary>
        private Track getTrackInSelection()
        {
            int i = getTracksEditorRowIndex(Mouse.GetPosition(this).Y);
            if (i >= 0)
            {
                ObservableCollection<Track> row = m_trackManager.GetRow(i);

                // ToList makes a copy, so sorting by TrackStart leaves the manager's row order
                // untouched.
                List<Track> sortTrackList = row.ToList();

                sortTrackList.Sort(delegate(Track track1, Track track2)
                {
                    if (track1.TrackStart != track2.TrackStart)
                    {
                        if (track1.TrackStart < track2.TrackStart)
                        {
                            return -1;
                        }
                        else
                        {
                            return 1;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                });

                foreach (Track track in sortTrackList)
                {
                    if (track.TrackStart > SelectionRange.From && track.TrackStart < SelectionRange.To)
                    {
                        return track;
                    }
                    else if (track.TrackEnd > SelectionRange.From && track.TrackEnd < SelectionRange.To)
                    {
                        return track;
                    }
                }
            }
            return null;
        }

        private void TrackEditorCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            // m_bMouseInControl decides whether OnRender draws the cursor line, so leaving the
            // canvas hides it after the redraw.
            m_bMouseInControl = false;

            InvalidateVisual();
        }

        private void TrackEditorCanvas_MouseEnter(object sender, MouseEventArgs e)
        {
            m_bMouseInControl = true;

            InvalidateVisual();
        }

        /// <summary>
        /// Gets or sets the selection range of the editor.
        /// </summary>
        public Range SelectionRange
        {
            get
            {
                // Reading through the property orders the ends first, so callers always get From
                // not greater than To.
                fixSelectionRange();
                return m_selectionRange;
            }
            set
            {
                fixSelectionRange();
                // The new range is stored as given and drawn at once, without a PropertyChanged
                // notice.
                m_selectionRange = value;
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Use mouseDrag-events only for one row. Used in the CutRoom.
        /// </summary>
        public bool OnlySingleRow
        {
            get
            {
                return m_onlySingleRow;
            }
            // Setting the flag does not redraw; the change shows at the next render.
            set
            {
                m_onlySingleRow = value;
            }
        }

        /// <summary>
        /// Tests the selection edges with a tolerance of 5 pixels converted to seconds, To before
        /// From, and sets the cursor to match; at zoom 10 the tolerance is 0.5 s. It returns +1 for
        /// To, -1 for From and 0 elsewhere, so for a point selection +1 wins.
        /// </summary>
        private int checkMouseInResizeMode()
        {
            double fPosition = getTimestampUnderMouseCursor();
            double fDistance = getVirtualPositionFromPixel(5);

            if (Math.Abs(fPosition - m_selectionRange.To) < fDistance)
            {
                Cursor = Cursors.SizeWE;
                return +1;
            }
            else if (Math.Abs(fPosition - m_selectionRange.From) < fDistance)
            {
                Cursor = Cursors.SizeWE;
                return -1;
            }
            else
            {
                Cursor = Cursors.Arrow;
                return 0;
            }
        }

        /// <summary>
        /// Returns 1 and remembers the marker when the pointer is in the 15-pixel band that starts
        /// CutDeleteDistanceToHeaderPanel below the header and within 19 pixels to the right of a
        /// marker. The first matching marker in list order wins. Otherwise it clears
        /// m_fDeleteCutMarker, resets the cursor and returns 0.
        /// </summary>
        private int checkIsDeleteCutMarkerVisible()
        {
            Point p = Mouse.GetPosition(this);

            double fXPos = p.X;
            double fYPos = Mouse.GetPosition(this).Y;

            if (fYPos < (TrackConstants.HeaderPanelHeight + TrackConstants.CutDeleteDistanceToHeaderPanel) ||
                fYPos > (TrackConstants.HeaderPanelHeight + TrackConstants.CutDeleteDistanceToHeaderPanel + 15))
            {
                return 0;
            }

            double fmouseOverPos = getTimestampUnderMouseCursor();

            double fIconvirtual = getVirtualPositionFromPixel(19);

            foreach (double fCutMarker in m_trackManager.CutMarkers)
            {
                Range m_range = new Range();
                m_range.From = fCutMarker;
                m_range.To = fCutMarker + fIconvirtual;

                if (m_range.From <= fmouseOverPos && m_range.To >= fmouseOverPos)
                {
                    m_fDeleteCutMarker = fCutMarker;
                    Cursor = Cursors.Hand;
                    return 1;
                }
            }
            this.m_fDeleteCutMarker = -1;
            Cursor = Cursors.Arrow;
            return 0;
        }

        /// <summary>
        /// Tests the grabber icons drawn above the header line. y must lie between
        /// CutMoveIconHeight plus 2 pixels above the header's bottom and that bottom, and x within
        /// an icon-wide span centred on the marker. A hit sets m_fSelectedCutMarker and returns 1;
        /// otherwise it clears that field and returns -1.
        /// </summary>
        private int checkIsMoveIconClick()
        {
            Point p = Mouse.GetPosition(this);

            double fXPos = p.X;
            double fYPos = Mouse.GetPosition(this).Y;

            if (fYPos < (TrackConstants.HeaderPanelHeight - TrackConstants.CutMoveIconHeight - 2) ||
                fYPos > (TrackConstants.HeaderPanelHeight))
            {
                return -1;
            }

            double fmouseOverPos = getTimestampUnderMouseCursor();

            double fIconvirtual = getVirtualPositionFromPixel(TrackConstants.CutMoveIconWidth);

            foreach (double fCutMarker in m_trackManager.CutMarkers)
            {
                Range m_range = new Range();
                m_range.From = fCutMarker - getVirtualPositionFromPixel(TrackConstants.CutMoveIconWidth / 2);
                m_range.To = fCutMarker - getVirtualPositionFromPixel(TrackConstants.CutMoveIconWidth / 2) + fIconvirtual;

                if (m_range.From <= fmouseOverPos && m_range.To >= fmouseOverPos)
                {
                    this.m_fSelectedCutMarker = fCutMarker;
                    Cursor = Cursors.SizeWE;
                    return 1;
                }
            }
            this.m_fSelectedCutMarker = -1;
            Cursor = Cursors.Arrow;
            return -1;
        }

        /// <summary>
        /// Decides whether drawCutMarkers shows the delete icon for one marker, and it never does
        /// inside the header. Below the header it does when the pointer is on the icon, 3 to 19
        /// pixels right of the marker within the delete band, or on the marker line, 2 pixels left
        /// to 3 right, at any height.
        /// </summary>
        bool canDeleteCutMarkerVisible(double cutMarker)
        {

            Point p = Mouse.GetPosition(this);

            double fXPos = p.X;
            double fYPos = Mouse.GetPosition(this).Y;

            if (fYPos > 0 && fYPos < TrackConstants.HeaderPanelHeight)
            {
                return false;
            }
            double fmouseOverPos = getTimestampUnderMouseCursor();

            double fIconvirtual = getVirtualPositionFromPixel(16);

            Range iconRange = new Range();
            iconRange.From = cutMarker + getVirtualPositionFromPixel(3);
            iconRange.To = iconRange.From + fIconvirtual;

            if (iconRange.From <= fmouseOverPos && iconRange.To >= fmouseOverPos)
            {
                // Inside the icon's x span the band decides alone, so a pointer there but above or
                // below the band gets false without the line test.
                if (fYPos < (TrackConstants.HeaderPanelHeight + TrackConstants.CutDeleteDistanceToHeaderPanel) ||
              fYPos > (TrackConstants.HeaderPanelHeight + TrackConstants.CutDeleteDistanceToHeaderPanel + 16))
                {
                    return false;
                }
                return true;
            }

            double fCutPixelPos = getPixelPositionFromVirtual(cutMarker - this.m_currentViewRange.From);

            Range cutMarkerRange = new Range();
            cutMarkerRange.From = cutMarker - getVirtualPositionFromPixel(2);
            cutMarkerRange.To = cutMarker + getVirtualPositionFromPixel(3);

            if (cutMarkerRange.From <= fmouseOverPos && cutMarkerRange.To >= fmouseOverPos)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The same grabber test as checkIsMoveIconClick for a single marker, used while drawing; a
        /// hit sets the resize cursor, a miss leaves the cursor as it is.
        /// </summary>
        bool mouseOverMoveCutMarker(double cutMarker)
        {
            Point p = Mouse.GetPosition(this);

            double fXPos = p.X;
            double fYPos = Mouse.GetPosition(this).Y;

            if (fYPos < (TrackConstants.HeaderPanelHeight - TrackConstants.CutMoveIconHeight - 2) ||
                fYPos > (TrackConstants.HeaderPanelHeight))
            {
                return false;
            }
            double fmouseOverPos = getTimestampUnderMouseCursor();

            double fIconvirtual = getVirtualPositionFromPixel(TrackConstants.CutMoveIconWidth);

            Range iconRange = new Range();
            iconRange.From = cutMarker - getVirtualPositionFromPixel(TrackConstants.CutMoveIconWidth / 2);
            iconRange.To = cutMarker - getVirtualPositionFromPixel(TrackConstants.CutMoveIconWidth / 2) + fIconvirtual;

            if (iconRange.From <= fmouseOverPos && iconRange.To >= fmouseOverPos)
            {
                Cursor = Cursors.SizeWE;
                return true;
            }

            return false;
        }

        /// <summary>
        /// A left-button drag changes the selection only when neither a track move nor a cut-marker
        /// drag is running. After that the edge cursor, track and marker drags, the tool control,
        /// the selected rows and the selection list are updated before the redraw.
        /// </summary>
        private void TrackEditorCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && !m_trackMoveable && this.m_fMoveCutMarker < 0)
            {
                double fTimestamp = getTimestampUnderMouseCursor();

                // A point grows towards the cursor: a move to the right sets To, a move to the
                // left sets From.
                if (m_selectionRange.IsPoint)
                {
                    if (fTimestamp > m_selectionRange.From)
                    {
                        m_selectionRange.To = fTimestamp;
                    }
                    else
                    {
                        m_selectionRange.From = fTimestamp;
                    }
                }
                else
                {
                    // For a range, m_oldTimestamp tells which edge followed the cursor on the
                    // previous move. That edge keeps following while the cursor stays inside the
                    // range, and past either end the range grows. E.g. 10..20 with the last cursor
                    // at 20: a move to 15 gives 10..15, then a move to 8 gives 8..15.
                    if (fTimestamp < m_selectionRange.To)
                    {
                        if (m_selectionRange.To < fTimestamp)
                        {
                            m_selectionRange.To = fTimestamp;
                        }

                        if (m_selectionRange.From < fTimestamp && m_oldTimestamp == m_selectionRange.To)
                        {
                            m_selectionRange.To = fTimestamp;
                        }

                        if (m_selectionRange.From < fTimestamp && m_oldTimestamp == m_selectionRange.From)
                        {
                            m_selectionRange.From = fTimestamp;
                        }

                        if (m_selectionRange.From > fTimestamp)
                        {
                            m_selectionRange.From = fTimestamp;
                        }
                    }
                    else
                    {
                        m_selectionRange.To = fTimestamp;
                    }
                }

                // Written only during a selection drag; the exact equality tests above work
                // because each edge that follows the cursor is given this same value.
                m_oldTimestamp = fTimestamp;
            }
            checkMouseInResizeMode();

            if (m_trackMoveable && this.m_moveTrack != null)
            {
                Cursor = Cursors.Hand;
                moveSelectedTrack();
            }

            if (m_fMoveCutMarker > 0)
            {
                moveSelectedCutMarker();
            }

            if (this.m_trackToolControl != null)
            {
                this.m_trackToolControl.UpdateControls();
            }

            // While a range is dragged across rows, every row from the anchor row to the row under
            // the pointer is selected; over the header or a gap (-1) the last set is kept.
            if (!m_selectionRange.IsPoint && e.LeftButton == MouseButtonState.Pressed)
            {
                int trackY = getTracksEditorRowIndex(Mouse.GetPosition(this).Y);
                if (trackY >= 0)
                {
                    m_selectedRows = checkAllSelectedRows(m_firstSelectedRow, trackY);
                }
            }

            updateTracksInSelectionList();

            InvalidateVisual();
        }

        /// <summary>
        /// Shifts the clone by the cursor's movement since the previous call and stops at 0. E.g.
        /// clone at 3.0, previous cursor 12.0, cursor now 12.5: the clone goes to 3.5; a later move
        /// back by 5 s puts it at 0, not -1.5.
        /// </summary>
        private void moveSelectedTrack()
        {
            double fTrackStart = m_moveTrack.TrackStart;

            double fTimestamp = getTimestampUnderMouseCursor();

            double offset = fTimestamp - m_selectedTrackDownPos;

            if (offset > 0)
            {
                m_moveTrack.TrackStart += offset;
            }
            else
            {
                offset *= -1;
                if (m_moveTrack.TrackStart - offset >= 0)
                {
                    m_moveTrack.TrackStart -= offset;
                    
                }
                else
                {
                    m_moveTrack.TrackStart = 0;
                }

            }

            // Storing the cursor time makes the next call add only the new movement instead of the
            // whole distance since the press.
            m_selectedTrackDownPos = fTimestamp;
        }

        /// <summary>
        /// Set on mouse-up when a cut-marker drag has replaced a stored marker, and cleared at the
        /// start of the next mouse-up's marker handling.
        /// </summary>
        bool m_bCutMarkerMoved = false;
        public bool IsMoveCutMarker()
        {
            return m_bCutMarkerMoved;
        }

        /// <summary>
        /// Same step-wise shifting as moveSelectedTrack, applied to the dragged marker position and
        /// clamped at 0; mouse-up clamps it again to at least 1 before storing it.
        /// </summary>
        private void moveSelectedCutMarker()
        {
            double fTimestamp = getTimestampUnderMouseCursor();
            double offset = fTimestamp - m_fSelectedCutMarkerDownPos;

            if (offset > 0)
            {
                m_fMoveCutMarker += offset;
            }
            else
            {
                offset *= -1;
                if (m_fMoveCutMarker - offset >= 0)
                {
                    m_fMoveCutMarker -= offset;
                }
                else
                {
                    m_fMoveCutMarker = 0;
                }

            }
            m_fSelectedCutMarkerDownPos = fTimestamp;
        }

        /// <summary>
        /// Returns the first track, in row and list order, whose span includes the cursor time with
        /// both ends inclusive and which sits in the row under the pointer, or null.
        /// </summary>
        private Track findTrackOnMousePosition()
        {
            double fYPosition = Mouse.GetPosition(this).Y;
            double fTimestamp = getTimestampUnderMouseCursor();
            for (int i = 0; i < m_trackManager.GetRowCount(); i++)
            {
                ObservableCollection<Track> row = m_trackManager.GetRow(i);

                foreach (Track track in row)
                {
                    if (track.TrackStart <= fTimestamp
                        && track.TrackEnd >= fTimestamp
                        && i == getTracksEditorRowIndex(fYPosition))
                    {
                        return track;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Ignores the pointer: scans the rows from 0 and returns the first track whose span
        /// includes SelectionRange.From, ends inclusive. At a boundary shared by two tracks the one
        /// met first wins.
        /// </summary>
        public Track FindTrackOnSelectionPosition()
        {
            double fTimestamp = SelectionRange.From;
            for (int i = 0; i < m_trackManager.GetRowCount(); i++)
            {
                ObservableCollection<Track> row = m_trackManager.GetRow(i);

                foreach (Track track in row)
                {
                    if (track.TrackStart <= fTimestamp
                        && track.TrackEnd >= fTimestamp)
                    {
                        return track;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// True when the track covers the cursor time, ends inclusive, and rowIndex is the row
        /// under the pointer; drawTracks uses it to find the hovered track.
        /// </summary>
        private bool trackUnderMousePosition(Track track, int rowIndex)
        {
            double fYPosition = Mouse.GetPosition(this).Y;
            double fTimestamp = getTimestampUnderMouseCursor();

            if (track.TrackStart <= fTimestamp
                        && track.TrackEnd >= fTimestamp
                        && rowIndex == getTracksEditorRowIndex(fYPosition))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the vertical pixel span of row rowIndex when the cursor time lies on the track,
        /// otherwise a new empty Range. Rows follow the header, each one row high and followed by a
        /// TrackRowHeightDistance gap: with a header of 40, rows of 100 and gaps of 10, row 1 spans
        /// 150..250.
        /// </summary>
        private Range trackHeightRange(Track track, int rowIndex)
        {
            Point p = Mouse.GetPosition(this);

            double fXPos = p.X;
            double fYPosition = Mouse.GetPosition(this).Y;
            double fTimestamp = getTimestampUnderMouseCursor();

            if (track.TrackStart <= fTimestamp
                        && track.TrackEnd >= fTimestamp)
            {
                double trackheight = trackActualHeight();
                double rowY = TrackConstants.HeaderPanelHeight;

                for (int i = 0; i < m_trackManager.GetRowCount(); i++)
                {
                    Range m_range = new Range();
                    m_range.From = rowY;
                    rowY += trackheight;
                    m_range.To = rowY;
                    rowY += TrackConstants.TrackRowHeightDistance;

                    if (i == rowIndex)
                    {
                        return m_range;
                    }
                }
            }

            return new Range();
        }


        /// <summary>
        /// Vertical box for the selection rectangle: from the top of the lowest listed row down
        /// through as many rows as the list holds. This assumes a contiguous run such as
        /// checkAllSelectedRows produces. An empty list gives the whole area below the header.
        /// </summary>
        private Range getSelectedRowHeight(List<int> list)
        {
            double trackheight = trackActualHeight();
            double rowY = TrackConstants.HeaderPanelHeight;

            Range m_range = new Range();
            m_range.From = TrackConstants.HeaderPanelHeight;
            m_range.To = this.ActualHeight;

            if (list.Count == 0)
            {
                return m_range;
            }
            list.Sort();

            int firstRow = list[0];

            for (int i = 0; i < m_trackManager.GetRowCount(); i++)
            {
                m_range.From = rowY;
                rowY += trackheight;
                m_range.To = rowY;
                rowY += TrackConstants.TrackRowHeightDistance;

                if (firstRow == i)
                {
                    break;
                }
            }

            // Each further row adds one row height plus the gap before it, so [1,2] ends at the
            // bottom of row 2.
            for (int i = 1; i < list.Count; i++)
            {
                rowY += trackheight;
                m_range.To = rowY;
                rowY += TrackConstants.TrackRowHeightDistance;
            }



            return m_range;
        }

        /// <summary>
        /// Maps a y position to a row index with inclusive bounds. With a header of 40, rows of 100
        /// and gaps of 10, y 145 lies in the gap and gives -1, and y 150 gives 1.
        /// </summary>
        private int getTracksEditorRowIndex(double mouseYPosition)
        {
            double trackheight = trackActualHeight();
            int nTrackIndex = -1;
            double rowY = TrackConstants.HeaderPanelHeight;

            for (int i = 0; i < m_trackManager.GetRowCount(); i++)
            {
                Range m_range = new Range();
                m_range.From = rowY;
                rowY += trackheight;
                m_range.To = rowY;
                rowY += TrackConstants.TrackRowHeightDistance;

                if (m_range.From <= mouseYPosition && m_range.To >= mouseYPosition)
                {
                    nTrackIndex = i;
                    break;
                }
            }
            return nTrackIndex;
        }

        /// <summary>
        /// Returns every row between the two indices, inclusive and ascending, in either argument
        /// order; e.g. (2, 0) gives [0, 1, 2].
        /// </summary>
        private List<int> checkAllSelectedRows(int firstSelectedRow, int lastselectedRow)
        {
            List<int> resultList = new List<int>();

            int from = firstSelectedRow;
            int to = lastselectedRow;

            if (lastselectedRow < firstSelectedRow)
            {
                from = lastselectedRow;
                to = firstSelectedRow;
            }

            while (from <= to)
            {
                resultList.Add(from);
                from++;
            }
            return resultList;
        }

        /// <summary>
        /// View start plus the pointer's x in seconds: with the view starting at 30 s and zoom 10,
        /// x 50 gives 35 s.
        /// </summary>
        private double getTimestampUnderMouseCursor()
        {
            double fPosition = Mouse.GetPosition(this).X;
            return m_currentViewRange.From + getVirtualPositionFromPixel(fPosition);
        }

        /// <summary>
        /// Public access to the time under the pointer, with no selection or cursor side effects.
        /// </summary>
        public double GetCurrentTimestamp()
        {
            return getTimestampUnderMouseCursor();
        }

        /// <summary>
        /// Returns the stored From without ordering it, so while a drag runs this can still be the
        /// larger end.
        /// </summary>
        public double GetTimestamp()
        {
            return this.m_selectionRange.From;
        }

        /// <summary>
        /// Two digits for values from 0 to 99: 7 gives "07", 42 stays "42".
        /// </summary>
        private string padByZero(int nValue)
        {
            if (nValue < 10)
            {
                return "0" + nValue;
            }
            else
            {
                return "" + nValue;
            }
        }

        /// <summary>
        /// Seven levels from fine to coarse, tried in this order by getGridGenerator. Above 140
        /// pixels per second lines come every 0.1 s and labels every second; below 0.4 lines come
        /// every 2 minutes and labels every 10 minutes. The two finest levels print short times in
        /// seconds, the middle ones use mm:ss under an hour, and the three coarsest always use
        /// hh:mm:ss.
        /// </summary>
        private void initGridGeneratorTypes()
        {
            m_gridGeneratorTypes = new List<GridGeneratorType>();
            GridGeneratorType gridType;

            gridType = new GridGeneratorType();
            gridType.FromFactor = 140;
            gridType.ToFactor = double.MaxValue;
            gridType.TextSpacing = 1;
            gridType.GridLineSpacing = 0.1;
            gridType.TextForTimestamp = delegate(double fTimestamp)
            {
                // Under a minute only whole seconds are shown, truncated, so 45.7 gives "45s".
                if (fTimestamp < 60)
                {
                    return (int)fTimestamp + "s";
                }

                double fm, fs;

                if (fTimestamp < 3600)
                {
                    // Minutes and remaining seconds, both truncated, so 125.9 gives "02:05".
                    fm = Math.Truncate(fTimestamp / 60);
                    fs = fTimestamp - fm * 60;
                    return padByZero((int)fm) + ":" + padByZero((int)fs);
                }
                else
                {
                    // From an hour on, hours, minutes and seconds are split off in turn, each
                    // truncated.
                    double fh = Math.Truncate(fTimestamp / 3600);
                    double fm2 = fTimestamp - fh * 3600;
                    double fm3 = Math.Truncate(fm2 / 60);
                    double fs3 = fm2 - fm3 * 60;
                    return padByZero((int)fh) + ":" + padByZero((int)fm3) + ":" + padByZero((int)fs3);
                }
            };
            m_gridGeneratorTypes.Add(gridType);

            gridType = new GridGeneratorType();
            // 80 to 140 pixels per second: lines every half second and a label every second, that
            // is every 80 to 140 pixels.
            gridType.FromFactor = 80;
            gridType.ToFactor = 140;
            gridType.TextSpacing = 1;
            gridType.GridLineSpacing = 0.5;
            gridType.TextForTimestamp = delegate(double fTimestamp)
            {
                if (fTimestamp < 60)
                {
                    return (int)fTimestamp + "s";
                }

                double fm, fs;
                if (fTimestamp < 3600)
                {
                    fm = Math.Truncate(fTimestamp / 60);
                    fs = fTimestamp - fm * 60;
                    return padByZero((int)fm) + ":" + padByZero((int)fs);
                }
                else
                {
                    double fh = Math.Truncate(fTimestamp / 3600);
                    double fm2 = fTimestamp - fh * 3600;
                    double fm3 = Math.Truncate(fm2 / 60);
                    double fs3 = fm2 - fm3 * 60;
                    return padByZero((int)fh) + ":" + padByZero((int)fm3) + ":" + padByZero((int)fs3);
                }
            };
            m_gridGeneratorTypes.Add(gridType);

            gridType = new GridGeneratorType();
            // 15 to 80 pixels per second: a line every second and a label every 10 s, so labels
            // land 150 to 800 pixels apart.
            gridType.FromFactor = 15;
            gridType.ToFactor = 80;
            gridType.TextSpacing = 10;
            gridType.GridLineSpacing = 1;
            gridType.TextForTimestamp = delegate(double fTimestamp)
            {
                double fm, fs;
                if (fTimestamp < 3600)
                {
                    fm = Math.Truncate(fTimestamp / 60);
                    fs = fTimestamp - fm * 60;
                    return padByZero((int)fm) + ":" + padByZero((int)fs);
                }
                else
                {
                    double fh = Math.Truncate(fTimestamp / 3600);
                    double fm2 = fTimestamp - fh * 3600;
                    double fm3 = Math.Truncate(fm2 / 60);
                    double fs3 = fm2 - fm3 * 60;
                    return padByZero((int)fh) + ":" + padByZero((int)fm3) + ":" + padByZero((int)fs3);
                }
            };
            m_gridGeneratorTypes.Add(gridType);

            gridType = new GridGeneratorType();
            // 5 to 15 pixels per second: lines every 10 s and labels every 30 s, 150 to 450 pixels
            // apart.
            gridType.FromFactor = 5;
            gridType.ToFactor = 15;
            gridType.TextSpacing = 30;
            gridType.GridLineSpacing = 10;
            gridType.TextForTimestamp = delegate(double fTimestamp)
            {
                double fm, fs;
                if (fTimestamp < 3600)
                {
                    fm = Math.Truncate(fTimestamp / 60);
                    fs = fTimestamp - fm * 60;
                    return padByZero((int)fm) + ":" + padByZero((int)fs);
                }
                else
                {
                    double fh = Math.Truncate(fTimestamp / 3600);
                    double fm2 = fTimestamp - fh * 3600;
                    double fm3 = Math.Truncate(fm2 / 60);
                    double fs3 = fm2 - fm3 * 60;
                    // The hour is shown, for example 3725 gives "01:02:05".
                    return padByZero((int)fh) + ":" + padByZero((int)fm3) + ":" + padByZero((int)fs3);
                }
            };
            m_gridGeneratorTypes.Add(gridType);

            gridType = new GridGeneratorType();
            // 1.75 to 5 pixels per second: lines every 30 s and labels every minute, 105 to 300
            // pixels apart.
            gridType.FromFactor = 1.75;
            gridType.ToFactor = 5;
            gridType.TextSpacing = 60;
            gridType.GridLineSpacing = 30;
            gridType.TextForTimestamp = delegate(double fTimestamp)
            {
                double fh = Math.Truncate(fTimestamp / 3600);
                double fm = fTimestamp - fh * 3600;
                double fm2 = Math.Truncate(fm / 60);
                double fs2 = fm - fm2 * 60;
                // Always hh:mm:ss, even under an hour, so 300 gives "00:05:00".
                return padByZero((int)fh) + ":" + padByZero((int)fm2) + ":" + padByZero((int)fs2);
            };
            m_gridGeneratorTypes.Add(gridType);

            gridType = new GridGeneratorType();
            // 0.4 to 1.75 pixels per second, which includes the start zoom of 1.0: lines every
            // minute and labels every 5 minutes.
            gridType.FromFactor = 0.4;
            gridType.ToFactor = 1.75;
            gridType.TextSpacing = 300;
            gridType.GridLineSpacing = 60;
            gridType.TextForTimestamp = delegate(double fTimestamp)
            {
                double fh = Math.Truncate(fTimestamp / 3600);
                double fm = fTimestamp - fh * 3600;
                double fm2 = Math.Truncate(fm / 60);
                double fs2 = fm - fm2 * 60;
                return padByZero((int)fh) + ":" + padByZero((int)fm2) + ":" + padByZero((int)fs2);
            };
            m_gridGeneratorTypes.Add(gridType);

            gridType = new GridGeneratorType();
            // Below 0.4, down to the 0.17 floor: lines every 2 minutes and labels every 10
            // minutes, 102 to 240 pixels apart.
            gridType.FromFactor = 0;
            gridType.ToFactor = 0.4;
            gridType.TextSpacing = 600;
            gridType.GridLineSpacing = 120;
            gridType.TextForTimestamp = delegate(double fTimestamp)
            {
                double fh = Math.Truncate(fTimestamp / 3600);
                double fm = fTimestamp - fh * 3600;
                double fm2 = Math.Truncate(fm / 60);
                double fs2 = fm - fm2 * 60;
                return padByZero((int)fh) + ":" + padByZero((int)fm2) + ":" + padByZero((int)fs2);
            };
            m_gridGeneratorTypes.Add(gridType);
        } //initGridGeneratorTypes

        /// <summary>
        /// Reports the visible span in seconds together with fMax, the end of the longest track.
        /// </summary>
        private void fireScrollbarRangeChanged(double fMax)
        {
            if (this.ScrollbarRangeChanged != null)
            {
                ScrollbarRangeChanged(this, m_currentViewRange.To - m_currentViewRange.From, fMax);
            }
        }

        /// <summary>
        /// Each notch zooms by a factor of 1.1 around the time under the pointer; marking the event
        /// handled keeps it from bubbling on to parent elements.
        /// </summary>
        private void EditorControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            if (e.Delta > 0)
            {
                doZoom(true, getTimestampUnderMouseCursor());
            }
            else
            {
                doZoom(false, getTimestampUnderMouseCursor());
            }
        }

        /// <summary>
        /// Keeps the zoom between 0.17 and 500 pixels per second, the range the grid levels cover.
        /// </summary>
        private void clipZoomFactorX()
        {
            if (m_fZoomFactorX < 0.17)
            {
                m_fZoomFactorX = 0.17;
            }
            if (m_fZoomFactorX > 500)
            {
                m_fZoomFactorX = 500;
            }
        }

        private void EditorControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        internal double ScrollbarOffset
        {
            get { return m_currentViewRange.From; }
            // Snaps the new view start down to a whole pixel step and keeps the visible width. At
            // zoom 4 the step is 0.25 s, so 10.3 becomes 10.25.
            set
            {
                double fIncrement = getIncrement();
                double fFrom = Math.Truncate(value / fIncrement) * fIncrement;
                double fVirtualWidth = m_currentViewRange.To - m_currentViewRange.From;
                m_currentViewRange.From = fFrom;
                m_currentViewRange.To = fFrom + fVirtualWidth;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Selects from 0 to the end of the longest track in the stored range, without changing the
        /// selected rows or raising PropertyChanged.
        /// </summary>
        public void MarkAll()
        {
            double fMax = getMaxVirtualWidth();

            m_selectionRange.From = 0;
            m_selectionRange.To = fMax;
            InvalidateVisual();
        }

        /// <summary>
        /// Fits the longest track into the width minus 10 pixels, keeping the view start. Without
        /// tracks the maximum is 0, the division gives infinity for any width above 10, and
        /// clipping turns that into the 500 cap.
        /// </summary>
        public void ZoomAll()
        {
            double fMax = getMaxVirtualWidth();

            m_fZoomFactorX = (this.ActualWidth - 10) / fMax;

            clipZoomFactorX();

            updateViewRange(ActualWidth);

            InvalidateVisual();
        }

        public double GetMaxDuration()
        {
            return getMaxVirtualWidth();
        }

        /// <summary>
        /// Resets the vertical scale to half the height below the header and stretches the view's
        /// time span to the new width at the same zoom.
        /// </summary>
        private void EditorControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            m_fZoomFactorY = (e.NewSize.Height - TrackConstants.HeaderPanelHeight) / 2;
            updateViewRange(e.NewSize.Width);
            InvalidateVisual();
        }

        /// <summary>
        /// Keeps From and sets To from the width at the current zoom: 800 pixels at zoom 4 show 200
        /// s. The scrollbar is told the new span.
        /// </summary>
        private void updateViewRange(double fWidth)
        {
            double fVirtualWidth = getVirtualPositionFromPixel(fWidth);
            m_currentViewRange.To = m_currentViewRange.From + fVirtualWidth;

            updateScrollbar();

        }

        /// <summary>
        /// Latest end, TrackStart plus Duration, over all rows; 0 when there are no tracks.
        /// </summary>
        private double getMaxVirtualWidth()
        {
            double fMax = 0;

            for (int i = 0; i < m_trackManager.GetRowCount(); i++)
            {

                ObservableCollection<Track> row = m_trackManager.GetRow(i);
                foreach (Track track in row)
                {
                    fMax = Math.Max(fMax, track.TrackStart + track.Duration);
                }
            }
            return fMax;
        }

        /// <summary>
        /// Seconds to pixels: at zoom 4, 2.5 s is 10 pixels. Callers subtract the view start first
        /// to get a position on screen.
        /// </summary>
        private double getPixelPositionFromVirtual(double fVirtual)
        {
            return fVirtual * m_fZoomFactorX;
        }

        /// <summary>
        /// Pixels to seconds, the inverse of getPixelPositionFromVirtual; hit-test tolerances given
        /// in pixels go through it, so they keep their size on screen at every zoom.
        /// </summary>
        private double getVirtualPositionFromPixel(double fPixelPosition)
        {
            return fPixelPosition / m_fZoomFactorX;
        }

        private void updateScrollbar()
        {
            fireScrollbarRangeChanged(getMaxVirtualWidth());
        }

        public TrackEditorManager TrackManager
        {
            get
            {
                return m_trackManager;
            }
        }

        public ObservableCollection<Track> TrackList
        {
            set
            {

                InvalidateVisual();
            }
            get
            {
                return m_trackManager.GetTrackList();
            }
        }

        /// <summary>
        /// The live list, not a copy: it is cleared and refilled on every mouse move and mouse-up.
        /// </summary>
        public List<Track> TracksInSelection
        {
            get
            {
                return this.m_TracksInSelectionRange;
            }
        }

        /// <summary>
        /// The live list of selected row indices; mouse handling replaces or clears it, and drawing
        /// sorts it in place.
        /// </summary>
        public List<int> SelectedRows
        {
            get
            {
                return this.m_selectedRows;
            }
        }

        public Track SelectedTrack
        {
            get
            {
                if (this.m_selectedTrack == null)
                {
                    return null;
                }
                return m_selectedTrack;
            }
            set
            {
                if (value == null)
                {
                    this.m_selectedTrack = null;
                }
                this.m_selectedTrack = value;
            }
        }

        /// <summary>
        /// The manager's own list: adding or removing here changes the stored markers directly,
        /// without an undo point.
        /// </summary>
        public List<double> CutMarkers
        {
            get
            {
                return m_trackManager.CutMarkers;
            }
            set
            {
                m_trackManager.CutMarkers = value;
            }
        }

        /// <summary>
        /// Any change in the manager's collections can change the longest track, so the scrollbar
        /// range is refreshed before the redraw.
        /// </summary>
        private void m_trackManager_CollectionChanged()
        {
            updateScrollbar();
            InvalidateVisual();
        }

        /// <summary>
        /// A button clicked inside the canvas (the track tool control) may have changed the tracks:
        /// the page refreshes its menu state and preview as after a mouse-up.
        /// </summary>
        private void TrackToolControl_Click(object sender, RoutedEventArgs e)
        {
            firePropertyChanged(SelectionRangePropertyName);
        }

        /// <summary>
        /// One pixel in seconds at the current zoom; waveforms are sampled once per pixel column
        /// with this step.
        /// </summary>
        private double getIncrement()
        {
            return ((1 / m_fZoomFactorX));
        }


        /// <summary>
        /// Layers are painted back to front: background, grid, waveforms, selection overlay, moving
        /// clone, selection, player marker, cut markers and cursor line. drawTracks must come
        /// before the tool control code because it sets m_hoverTrack.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            drawBackground(dc);
            drawGrid(dc);
            drawTracks(dc);
            drawSelectedTrack(dc);

            if (!m_onlySingleRow)
            {
                if (this.m_trackMoveable)
                {
                    drawMovingTrack(dc);
                }
            }

            drawSelectionRange(dc);
            drawPlayerMarker(dc);
            drawCutMarkers(dc);

            if (m_bMouseInControl)
            {
                drawSelectionCursor(dc);
            }

            // The tool control floats over the hovered track in multi-row mode and is created,
            // rebuilt or removed here so it follows the hover state of the latest render.
            if (this.m_hoverTrack != null && !m_onlySingleRow)
            {
                if (this.m_trackToolControl == null)
                {
                    fixSelectionRange();
                    Range heightRange = trackHeightRange(this.m_hoverTrack, m_trackManager.GetRowOf(this.m_hoverTrack));
                    // The control sits 2 pixels in from the track's left edge, or from the view's
                    // left edge when the track starts earlier, and 2 pixels below the top of the
                    // track's row.
                    double leftBorder = this.m_hoverTrack.TrackStart - this.m_currentViewRange.From;
                    if (this.m_hoverTrack.TrackStart < this.m_currentViewRange.From)
                    {
                        leftBorder = 0;
                    }

                    m_trackToolControl = new Pages.Editor.TrackToolControl(this.m_trackManager,
                        this.m_hoverTrack,
                        this.m_selectionRange,
                        getPixelPositionFromVirtual(leftBorder) + 2, heightRange.From + 2);
                    this.Children.Add(m_trackToolControl);
                }
                else
                {
                    // RefreshControl returning true asks for a rebuild, for instance after the
                    // control changed the tracks.
                    if (this.m_trackToolControl.RefreshControl())
                    {
                        this.m_refreshTrackToolControl = true;
                    }

                    // Rebuilt when a refresh is pending, or when the pointer has moved to another
                    // track and is not over the control, so the control stays put while the user
                    // reaches for it.
                    if (m_refreshTrackToolControl || (!this.m_trackToolControl.IsMouseOver && this.m_hoverTrack != this.m_trackToolControl.Track))
                    {
                        this.Children.Remove(m_trackToolControl);

                        fixSelectionRange();

                        double leftBorder = this.m_hoverTrack.TrackStart - this.m_currentViewRange.From;
                        if (this.m_hoverTrack.TrackStart < this.m_currentViewRange.From)
                        {
                            leftBorder = 0;
                        }

                        Range heightRange = trackHeightRange(this.m_hoverTrack, m_trackManager.GetRowOf(this.m_hoverTrack));

                        m_trackToolControl = new Pages.Editor.TrackToolControl(this.m_trackManager,
                            this.m_hoverTrack,
                            this.m_selectionRange,
                            getPixelPositionFromVirtual(leftBorder) + 2, heightRange.From + 2);
                        this.Children.Add(m_trackToolControl);
                        m_refreshTrackToolControl = false;
                    }
                }
            }
            else
            {
                // With no hovered track the control is kept while the pointer is on it and removed
                // otherwise or when a refresh is pending.
                if (this.m_trackToolControl != null)
                {
                    if (this.m_trackToolControl.RefreshControl())
                    {
                        this.m_refreshTrackToolControl = true;
                    }

                    if (m_refreshTrackToolControl || !this.m_trackToolControl.IsMouseOver)
                    {
                        this.Children.Remove(m_trackToolControl);
                        this.m_trackToolControl = null;
                        this.m_refreshTrackToolControl = false;
                    }
                }
            }

        } //OnRender

        /// <summary>
        /// For each row and track it moves the origin to the row's centre and scales y, then draws
        /// one rectangle per pixel column from -peak to +peak. It also records the hovered track
        /// and outlines it, and in red any track the moving clone would overlap in the row under
        /// the pointer.
        /// </summary>
        private void drawTracks(DrawingContext dc)
        {
            double fTrackActualHeight = trackActualHeight();
            m_fZoomFactorY = (fTrackActualHeight) / 2;

            double fIncrement = getIncrement();
            double fPixelIncrement = getPixelPositionFromVirtual(fIncrement);
            // Number of amplitude samples per pixel column, at least 1. At zoom 1 one pixel is 1
            // s, so with a sample interval of 0.01 s the peak is taken over 100 samples.
            int nIncrement = (int)(fIncrement / TrackConstants.TrackValueInterval);
            if (nIncrement < 1)
            {
                nIncrement = 1;
            }
            bool isMouseOverTrack = false;
            this.m_hoverTrack = null;

            for (int i = 0; i < m_trackManager.GetRowCount(); i++)
            {
                ObservableCollection<Track> row = m_trackManager.GetRow(i);

                foreach (Track track in row)
                {
                    isMouseOverTrack = trackUnderMousePosition(track, i);
                    if (isMouseOverTrack)
                    {
                        this.m_hoverTrack = track;
                    }

                    // Centre of row i: header height plus half a row, plus one row and one gap for
                    // each row above it.
                    dc.PushTransform(new TranslateTransform(0, TrackConstants.HeaderPanelHeight + (fTrackActualHeight / 2)
                      + (fTrackActualHeight + TrackConstants.TrackRowHeightDistance) * i
                      ));
                    dc.PushTransform(new ScaleTransform(1, m_fZoomFactorY, 0, 0));

                    // Tracks that are not Normal, and tracks wholly outside the view, are skipped
                    // after both transforms are popped, so the stack stays balanced.
                    if (track.TrackType != Track.TrackTypeEnum.Normal)
                    {
                        dc.Pop();
                        dc.Pop();
                        continue;
                    }

                    if (track.TrackEnd < m_currentViewRange.From || track.TrackStart > m_currentViewRange.To)
                    {
                        dc.Pop();
                        dc.Pop();
                        continue;
                    }

                    if (track.Amplitudes.LeftChannelAmplitude.Length > 0)
                    {
                        // Columns run from the later of the track start and the view start up to
                        // the earlier of the view end and the track end.
                        double fPos = Math.Max(track.TrackStart, m_currentViewRange.From);
                        while (fPos < Math.Min(m_currentViewRange.To, track.TrackEnd))
                        {
                            double fVolume = getVolumeFactorForTrack(track, fPos);

                            double fPixelPos = getPixelPositionFromVirtual(fPos - m_currentViewRange.From);
                            int nTrackPos = -1;

                            double fOffset = fPos - track.TrackStart;
                            if (fOffset > 0)
                            {
                                // Source sample index: time into the track plus SourceStartTime,
                                // divided by TrackValueInterval. The column at exactly TrackStart
                                // has offset 0 and is left empty.
                                nTrackPos = (int)((fOffset + track.SourceStartTime) / TrackConstants.TrackValueInterval);
                            }

                            if (nTrackPos >= 0 && nTrackPos < track.Amplitudes.LeftChannelAmplitude.Length)
                            {
                                // Both bounds use the same peak, so the waveform is symmetric
                                // about the centre line, and the fade factor for that moment
                                // scales it.
                                double fUpperBoundFactor = getVolumeFactorForPosition(track.Amplitudes.LeftChannelAmplitude, nTrackPos, nIncrement);
                                double fLowerBoundFactor = getVolumeFactorForPosition(track.Amplitudes.LeftChannelAmplitude, nTrackPos, nIncrement);

                                fUpperBoundFactor *= fVolume;
                                fLowerBoundFactor *= fVolume;

                                dc.DrawRectangle(m_solidColorBrush, null, new Rect(
                                  new Point(fPixelPos, -fUpperBoundFactor),
                                  new Point(fPixelPos + fPixelIncrement, fLowerBoundFactor)));

                            }
                            fPos += fIncrement;
                        }
                    }

                    // Pops only the scale: the outlines below are drawn in plain pixels but still
                    // centred on the row.
                    dc.Pop();

                    if (!m_onlySingleRow)
                    {
                        if (isMouseOverTrack)
                        {
                            Range heightRange = trackHeightRange(track, i);
                            double fLeft1 = getPixelPositionFromVirtual(track.TrackStart - m_currentViewRange.From);
                            Pen myPen2 = new Pen(m_solidColorBrush, 2.0);
                            myPen2.DashStyle = DashStyles.Dash;
                            dc.DrawRectangle(null, myPen2, new Rect(
                            fLeft1,
                            -((heightRange.To - heightRange.From) / 2),
                            getPixelPositionFromVirtual(track.TrackEnd - track.TrackStart),
                            (heightRange.To - heightRange.From)));

                        }

                        // While a move runs, tracks in the row under the pointer that overlap the
                        // clone, other than the original, get a red dashed outline as a warning.
                        if (m_moveTrack != null && m_trackMoveable)
                        {
                            int rowIndex = getTracksEditorRowIndex(Mouse.GetPosition(this).Y);
                            if (i == rowIndex)
                            {
                                if (track != m_selectedTrack && m_trackManager.CheckTracksOverlap(track, m_moveTrack))
                                {
                                    double fLeft2 = getPixelPositionFromVirtual(track.TrackStart - m_currentViewRange.From);
                                    Pen myPen = new Pen(Brushes.Red, 2.0);
                                    myPen.DashStyle = DashStyles.Dash;
                                    dc.DrawRectangle(null, myPen, new Rect(
                                    fLeft2,
                                    -(fTrackActualHeight / 2),
                                       getPixelPositionFromVirtual(track.TrackEnd - track.TrackStart),
                                    (fTrackActualHeight)));
                                }
                            }
                        }
                    }
                    dc.Pop();
                }
            }
        }//drawTracks

        /// <summary>
        /// Draws the clone of a moving track in orange in the row under the pointer, with a dashed
        /// outline; nothing is drawn when the pointer is on no row.
        /// </summary>
        private void drawMovingTrack(DrawingContext dc)
        {
            if (this.m_moveTrack == null)
            {
                return;
            }

            double fTrackActualHeight = trackActualHeight();
            m_fZoomFactorY = (fTrackActualHeight) / 2;

            double fIncrement = getIncrement();
            double fPixelIncrement = getPixelPositionFromVirtual(fIncrement);
            int nIncrement = (int)(fIncrement / TrackConstants.TrackValueInterval);
            if (nIncrement < 1)
            {
                nIncrement = 1;
            }

            int rowIndex = getTracksEditorRowIndex(Mouse.GetPosition(this).Y);
            if (rowIndex < 0)
            {
                return;
            }

            dc.PushTransform(new TranslateTransform(0, TrackConstants.HeaderPanelHeight + (fTrackActualHeight / 2) +
                 (fTrackActualHeight + TrackConstants.TrackRowHeightDistance) * rowIndex));
            dc.PushTransform(new ScaleTransform(1, m_fZoomFactorY, 0, 0));

            if (m_moveTrack.TrackType != Track.TrackTypeEnum.Normal)
            {
                dc.Pop();
                dc.Pop();
                return;
            }

            if (m_moveTrack.TrackEnd < m_currentViewRange.From || m_moveTrack.TrackStart > m_currentViewRange.To)
            {
                dc.Pop();
                dc.Pop();
                return;
            }


            if (m_moveTrack.Amplitudes.LeftChannelAmplitude.Length > 0)
            {
                double fPos = Math.Max(m_moveTrack.TrackStart, m_currentViewRange.From);
                while (fPos < Math.Min(m_currentViewRange.To, m_moveTrack.TrackEnd))
                {
                    double fVolume = getVolumeFactorForTrack(m_moveTrack, fPos);

                    double fPixelPos = getPixelPositionFromVirtual(fPos - m_currentViewRange.From);
                    int nTrackPos = -1;

                    double fOffset = fPos - m_moveTrack.TrackStart;
                    if (fOffset > 0)
                    {
                        nTrackPos = (int)((fOffset + m_moveTrack.SourceStartTime) / TrackConstants.TrackValueInterval);
                    }

                    if (nTrackPos >= 0 && nTrackPos < m_moveTrack.Amplitudes.LeftChannelAmplitude.Length)
                    {
                        double fUpperBoundFactor = getVolumeFactorForPosition(m_moveTrack.Amplitudes.LeftChannelAmplitude, nTrackPos, nIncrement);
                        double fLowerBoundFactor = getVolumeFactorForPosition(m_moveTrack.Amplitudes.LeftChannelAmplitude, nTrackPos, nIncrement);

                        fUpperBoundFactor *= fVolume;
                        fLowerBoundFactor *= fVolume;

                        dc.DrawRectangle(m_moveTrackBrush, null, new Rect(
                          new Point(fPixelPos, -fUpperBoundFactor),
                          new Point(fPixelPos + fPixelIncrement, fLowerBoundFactor)));

                    }
                    fPos += fIncrement;
                }
            }

            dc.Pop();


            // The outline uses the real row height in pixels after the scale was popped;
            // trackHeightRange gives an empty range when the cursor is off the clone's span.
            Range heightRange = trackHeightRange(m_moveTrack, rowIndex);
            double fLeft1 = getPixelPositionFromVirtual(m_moveTrack.TrackStart - m_currentViewRange.From);
            Pen heightRectPen = new Pen(m_moveTrackBrush, 2.0);
            heightRectPen.DashStyle = DashStyles.Dash;
            dc.DrawRectangle(null, heightRectPen, new Rect(
            fLeft1,
            -((heightRange.To - heightRange.From) / 2),
            getPixelPositionFromVirtual(m_moveTrack.TrackEnd - m_moveTrack.TrackStart),
            (heightRange.To - heightRange.From)));

            dc.Pop();
        }

        /// <summary>
        /// Paints the tracks in the selection again in the selection colour over their normal
        /// waveform, in each track's own row; single-row mode skips it.
        /// </summary>
        private void drawSelectedTrack(DrawingContext dc)
        {
            if (m_TracksInSelectionRange.Count <= 0 || m_onlySingleRow)
            {
                return;
            }
            double fTrackActualHeight = trackActualHeight();
            m_fZoomFactorY = (fTrackActualHeight) / 2;

            double fIncrement = getIncrement();
            double fPixelIncrement = getPixelPositionFromVirtual(fIncrement);
            int nIncrement = (int)(fIncrement / TrackConstants.TrackValueInterval);
            if (nIncrement < 1)
            {
                nIncrement = 1;
            }

            foreach (Track track in m_TracksInSelectionRange)
            {
                int rowIndex = m_trackManager.GetRowOf(track);

                if (rowIndex < 0)
                {
                    continue;
                }
                dc.PushTransform(new TranslateTransform(0, TrackConstants.HeaderPanelHeight + (fTrackActualHeight / 2) +
                  ((fTrackActualHeight + TrackConstants.TrackRowHeightDistance) * rowIndex)
                  ));
                dc.PushTransform(new ScaleTransform(1, m_fZoomFactorY, 0, 0));

                if (track.TrackType != Track.TrackTypeEnum.Normal)
                {
                    dc.Pop();
                    dc.Pop();
                    continue;
                }
                if (track.TrackEnd < m_currentViewRange.From || track.TrackStart > m_currentViewRange.To)
                {
                    dc.Pop();
                    dc.Pop();
                    continue;
                }
                if (track.Amplitudes.LeftChannelAmplitude.Length > 0)
                {
                    double fPos = Math.Max(track.TrackStart, m_currentViewRange.From);
                    while (fPos < Math.Min(m_currentViewRange.To, track.TrackEnd))
                    {
                        double fVolume = getVolumeFactorForTrack(track, fPos);

                        double fPixelPos = getPixelPositionFromVirtual(fPos - m_currentViewRange.From);
                        int nTrackPos = -1;
                        double fOffset = fPos - track.TrackStart;
                        if (fOffset > 0)
                        {
                            nTrackPos = (int)((fOffset + track.SourceStartTime) / TrackConstants.TrackValueInterval);
                        }
                        if (nTrackPos >= 0 && nTrackPos < track.Amplitudes.LeftChannelAmplitude.Length)
                        {
                            double fUpperBoundFactor = getVolumeFactorForPosition(track.Amplitudes.LeftChannelAmplitude, nTrackPos, nIncrement);
                            double fLowerBoundFactor = getVolumeFactorForPosition(track.Amplitudes.LeftChannelAmplitude, nTrackPos, nIncrement);
                            fUpperBoundFactor *= fVolume;
                            fLowerBoundFactor *= fVolume;

                            dc.DrawRectangle(m_selectedTrackBrush, null, new Rect(
                              new Point(fPixelPos, -fUpperBoundFactor),
                              new Point(fPixelPos + fPixelIncrement, fLowerBoundFactor)));

                        }
                        fPos += fIncrement;
                    }
                }

                dc.Pop();
                dc.Pop();
            }
        }

        /// <summary>
        /// Peak over a window of nRange samples centred on nIndex and clipped to the array, never
        /// below 0. For nRange 4 and index 10 it checks samples 8 to 12; for nRange 1 only the
        /// sample itself.
        /// </summary>
        private float getVolumeFactorForPosition(float[] aValues, int nIndex, int nRange)
        {
            int fIndexLowerBound = nRange / 2;
            int nPosLower = Math.Max(0, nIndex - fIndexLowerBound);
            int nPosUpper = Math.Min(aValues.Length - 1, nIndex + fIndexLowerBound);

            float fValue = 0;
            for (int i = nPosLower; i <= nPosUpper; i++)
            {
                fValue = Math.Max(fValue, aValues[i]);
            }
            return fValue;
        }

        /// <summary>
        /// Modifier times count from the source, so each is moved onto the timeline by subtracting
        /// SourceStartTime and adding TrackStart. The first fade covering fPos gives a linear
        /// factor, and other modifiers are passed over. E.g. a fade from 1 to 0 over 2 s at
        /// timeline 5 gives 0.5 at 6. No match gives 1.
        /// </summary>
        private double getVolumeFactorForTrack(Track track, double fPos)
        {
            foreach (ITrackModifier modifier in track.TrackModifier)
            {
                double fStart = modifier.Timestamp - track.SourceStartTime + track.TrackStart;
                double fEnd = fStart + modifier.Duration;

                if (fStart <= fPos && fPos <= fEnd)
                {
                    double fRelativePosition = fPos - fStart;

                    if (modifier.GetType().Equals(typeof(TrackModifierFade)))
                    {
                        double fStartValue = ((TrackModifierFade)modifier).StartValue;
                        double fEndValue = ((TrackModifierFade)modifier).EndValue;
                        return fRelativePosition / modifier.Duration * (fEndValue - fStartValue) + fStartValue;
                    }
                }
            }

            return 1;
        }

        /// <summary>
        /// Adds a marker at the selection start when it lies strictly inside a track, once only; a
        /// selection start of 0 adds nothing.
        /// </summary>
        public void SetCutMarker()
        {
            double fTimestamp = this.SelectionRange.From;
            if (fTimestamp == 0)
            {
                return;
            }

            int countOfTracks = this.TrackList.Count;

            for (int i = 0; i < countOfTracks; i++)
            {
                Track track = this.TrackList[i];
                // The scan stops at the first track that ends before the timestamp, so later
                // tracks in the list are not checked.
                if (track.TrackEnd < fTimestamp)
                {
                    return;
                }
                if (track.TrackStart < fTimestamp && track.TrackEnd > fTimestamp)
                {
                    if (!CutMarkers.Contains(fTimestamp))
                    {
                        this.CutMarkers.Add(fTimestamp);
                    }
                }
            }
            InvalidateVisual();
        }

        /// <summary>
        /// Replaces all cut markers with automatic ones. It samples each Normal track touching the
        /// view from its start, one pixel step at a time. A marker goes at the time into the track
        /// where the peak is at or below volumeLevel percent, at least minDuration after the
        /// previous marker.
        /// </summary>
        public void AutoCutMarker(double volumeLevel, double minDuration)
        {
            CutMarkers.Clear();
            double lastDuration = 0;
            int trackCount = this.TrackList.Count;
            List<double> tmpCutMarkers = new List<double>();

            double fIncrement = getIncrement();
            int nIncrement = (int)(fIncrement / TrackConstants.TrackValueInterval);
            if (nIncrement < 1)
            {
                nIncrement = 1;
            }


            foreach (Track track in m_trackManager.GetTrackList())
            {
                if (track.TrackType != Track.TrackTypeEnum.Normal)
                {
                    continue;
                }

                if (track.TrackEnd < m_currentViewRange.From || track.TrackStart > m_currentViewRange.To)
                {
                    continue;
                }

                if (track.Amplitudes.LeftChannelAmplitude.Length > 0)
                {
                    double fPos = Math.Max(track.TrackStart, 0);
                    while (fPos < track.TrackEnd)
                    {
                        double fVolume = getVolumeFactorForTrack(track, fPos);

                        double fPixelPos = getPixelPositionFromVirtual(fPos - m_currentViewRange.From);
                        int nTrackPos = -1;

                        double fOffset = fPos - track.TrackStart;
                        if (fOffset > 0)
                        {
                            nTrackPos = (int)((fOffset + track.SourceStartTime) / TrackConstants.TrackValueInterval);
                        }

                        if (nTrackPos >= 0 && nTrackPos < track.Amplitudes.LeftChannelAmplitude.Length)
                        {
                            double fUpperBoundFactor = getVolumeFactorForPosition(track.Amplitudes.LeftChannelAmplitude, nTrackPos, nIncrement);
                            double fLowerBoundFactor = getVolumeFactorForPosition(track.Amplitudes.LeftChannelAmplitude, nTrackPos, nIncrement);

                            fUpperBoundFactor *= fVolume;
                            fLowerBoundFactor *= fVolume;
                            // A negative volumeLevel skips the loudness test, so markers simply
                            // come every minDuration, e.g. at about 5, 10 and 15 for 5.
                            if (volumeLevel >= 0)
                            {
                                double average = (fUpperBoundFactor + fLowerBoundFactor) / 2;
                                if (average <= ((volumeLevel / 100)))
                                {
                                    if (fOffset - lastDuration >= minDuration)
                                    {
                                        // lastDuration is shared by all tracks, so a later track
                                        // only gets markers at offsets at least minDuration past
                                        // the last marker of an earlier one.
                                        lastDuration = fOffset;

                                        tmpCutMarkers.Add(fOffset);
                                    }
                                }
                            }
                            else
                            {
                                if (fOffset - lastDuration >= minDuration)
                                {
                                    lastDuration = fOffset;

                                    tmpCutMarkers.Add(fOffset);
                                }
                            }
                        }
                        fPos += fIncrement;
                    }
                }
            }

            // Offsets already in the list are added only once.
            foreach (double cut in tmpCutMarkers)
            {
                double t = cut;

                if (!CutMarkers.Contains(t))
                {
                    m_trackManager.CutMarkers.Add(t);
                }
            }
            InvalidateVisual();
        }

        /// <summary>
        /// A vertical line across the whole height at the player position; 0 keeps it hidden.
        /// </summary>
        private void drawPlayerMarker(DrawingContext dc)
        {
            if (m_fPlayerMarker == 0)
            {
                return;
            }
            double fx1 = getPixelPositionFromVirtual(m_fPlayerMarker - m_currentViewRange.From);

            dc.DrawLine(new Pen(m_playSelectionBrush, 1), new Point(fx1, 0), new Point(fx1, ActualHeight));
        }

        /// <summary>
        /// Each marker gets a 3-pixel line from the header down and a grabber image centred above
        /// the header line. The marker being dragged uses the hover colour at its dragged position,
        /// and the delete icon shows when the pointer is near a marker and no drag runs.
        /// </summary>
        private void drawCutMarkers(DrawingContext dc)
        {
            if (m_trackManager.CutMarkers.Count == 0)
            {
                return;
            }

            foreach (double cutMarker in m_trackManager.CutMarkers)
            {
                double fx1 = cutMarker;

                double fx12Start = getPixelPositionFromVirtual(fx1 - m_currentViewRange.From);

                if (m_fSelectedCutMarker == fx1)
                {
                    if (m_fMoveCutMarker >= 0)
                    {
                        fx12Start = getPixelPositionFromVirtual(m_fMoveCutMarker - m_currentViewRange.From);
                    }
                    dc.DrawLine(new Pen(m_cutSelectionHoverBrush, 3), new Point(fx12Start, TrackConstants.HeaderPanelHeight), new Point(fx12Start, ActualHeight));
                }
                else
                {
                    dc.DrawLine(new Pen(m_cutSelectionBrush, 3), new Point(fx12Start, TrackConstants.HeaderPanelHeight), new Point(fx12Start, ActualHeight));
                }



                // Looked up from the application resources on each draw; when it is missing no
                // grabber is drawn.
                ImageSource m_imageSource = Application.Current.Resources["MusicStudio.Style.CutRoom.CutMarker.CutGrabber"] as ImageSource;
                if (m_imageSource != null)
                {
                    dc.DrawImage(m_imageSource,
                           new Rect(
                               new Point(fx12Start - m_imageSource.Width / 2, TrackConstants.HeaderPanelHeight - m_imageSource.Height - 2),
                               new Point(fx12Start + (m_imageSource.Width / 2), TrackConstants.HeaderPanelHeight - 2)
                           )
                           );
                }

                if (m_fMoveCutMarker < 0)
                {
                    if (canDeleteCutMarkerVisible(fx1) || mouseOverMoveCutMarker(fx1))
                    {
                        ImageSource m_cutMarkerDeleteImageSource = Application.Current.Resources["MusicStudio.Style.CutRoom.CutMarker.Delete"] as ImageSource;
                        if (m_cutMarkerDeleteImageSource != null)
                        {
                            dc.DrawImage(m_cutMarkerDeleteImageSource,
                                   new Rect(
                                       new Point(fx12Start + TrackConstants.CutDeleteDistanceToCutMarker, TrackConstants.HeaderPanelHeight + TrackConstants.CutDeleteDistanceToHeaderPanel),
                                       new Point(fx12Start + TrackConstants.CutDeleteDistanceToCutMarker + m_cutMarkerDeleteImageSource.Width, TrackConstants.HeaderPanelHeight + TrackConstants.CutDeleteDistanceToHeaderPanel + m_cutMarkerDeleteImageSource.Height)
                                   )
                                   );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A point selection is a single line across the whole height; a range is a translucent
        /// rectangle over the selected rows, with the pixel ends swapped when From lies right of
        /// To.
        /// </summary>
        private void drawSelectionRange(DrawingContext dc)
        {
            double fx1 = getPixelPositionFromVirtual(m_selectionRange.From - m_currentViewRange.From);
            if (m_selectionRange.IsPoint)
            {
                dc.DrawLine(new Pen(m_selectionLineBrush, 1), new Point(fx1, 0), new Point(fx1, ActualHeight));
                return;
            }

            double fx2 = getPixelPositionFromVirtual(m_selectionRange.To - m_currentViewRange.From);
            if (fx1 > fx2)
            {
                double ftemp = fx1;
                fx1 = fx2;
                fx2 = ftemp;
            }

            Range selectedRowBox = getSelectedRowHeight(m_selectedRows);

            dc.DrawRectangle(m_areaSelectionBrush, m_backgroundGridPen, new Rect(fx1, selectedRowBox.From, (fx2 - fx1), selectedRowBox.To - selectedRowBox.From));
        }

        private void drawSelectionCursor(DrawingContext dc)
        {
            double fSelectionTimestamp = getTimestampUnderMouseCursor() - m_currentViewRange.From;
            double fx = getPixelPositionFromVirtual(fSelectionTimestamp);

            dc.DrawLine(new Pen(m_selectionLineBrush, 1), new Point(fx, 0), new Point(fx, this.ActualHeight));
        }

        /// <summary>
        /// Fills the area below the header with a faint white and draws a one-pixel frame around
        /// it.
        /// </summary>
        private void drawBackground(DrawingContext dc)
        {
            dc.DrawRectangle(m_backgroundColorBrush, null, new Rect(
              0, TrackConstants.HeaderPanelHeight,
              ActualWidth, ActualHeight - TrackConstants.HeaderPanelHeight));

            dc.DrawLine(m_backgroundGridPen, new Point(0, TrackConstants.HeaderPanelHeight), new Point(ActualWidth, TrackConstants.HeaderPanelHeight));
            dc.DrawLine(m_backgroundGridPen, new Point(ActualWidth, TrackConstants.HeaderPanelHeight), new Point(ActualWidth, ActualHeight));
            dc.DrawLine(m_backgroundGridPen, new Point(ActualWidth, ActualHeight), new Point(0, ActualHeight));
            dc.DrawLine(m_backgroundGridPen, new Point(0, ActualHeight), new Point(0, TrackConstants.HeaderPanelHeight));
        }

        /// <summary>
        /// Returns the first level whose bounds strictly enclose the zoom. A zoom exactly on a
        /// boundary such as 140 matches none and falls back to the last, coarsest level.
        /// </summary>
        private GridGeneratorType getGridGenerator()
        {
            for (int i = 0; i < m_gridGeneratorTypes.Count; i++)
            {
                if (m_gridGeneratorTypes[i].FromFactor < m_fZoomFactorX && m_fZoomFactorX < m_gridGeneratorTypes[i].ToFactor)
                {
                    return m_gridGeneratorTypes[i];
                }
            }
            return m_gridGeneratorTypes[m_gridGeneratorTypes.Count - 1];
        }

        /// <summary>
        /// Height of one row. With one row it is all the space below the header; with more, two
        /// gaps are subtracted and the rest is shared: 340 high, header 40, gap 10 and 3 rows give
        /// (300 - 20) / 3, about 93.3.
        /// </summary>
        private double trackActualHeight()
        {
            double heightContent = this.ActualHeight;
            heightContent -= TrackConstants.HeaderPanelHeight;

            if (m_trackManager.GetRowCount() > 1)
            {
                //Track Heights
                heightContent -= 2 * TrackConstants.TrackRowHeightDistance;
                heightContent /= m_trackManager.GetRowCount();
                if (Double.IsInfinity(heightContent))
                {
                    heightContent = ActualHeight;
                }
            }
            return heightContent;
        }

        private void drawGrid(DrawingContext dc)
        {
            GridGeneratorType gridType = getGridGenerator();
            double trackHeight = trackActualHeight();

            double yCenterpoint = TrackConstants.HeaderPanelHeight + trackHeight / 2;

            double yTopMost = TrackConstants.HeaderPanelHeight;

            double yBottomMost = TrackConstants.HeaderPanelHeight + trackHeight;

            for (int i = 0; i < m_trackManager.GetRowCount(); i++)
            {
                // A translucent black band darkens each row's area.
                SolidColorBrush myBrush = new SolidColorBrush(Color.FromArgb(90, 0, 0, 0));

                dc.DrawRectangle(myBrush
                    , null, new Rect(
                     new Point(0, yTopMost),
                    new Point(this.ActualWidth, yBottomMost)));

                dc.DrawLine(m_thickLinePen, new Point(0, yCenterpoint), new Point(ActualWidth, yCenterpoint));

                // Lines start at the last multiple of the spacing at or before the view start and
                // run one step past the view end: view 37..80 with spacing 10 draws 30 to 80.
                double fStart = gridType.GridLineSpacing * Math.Truncate(m_currentViewRange.From / gridType.GridLineSpacing);
                for (double fTimestamp = fStart; fTimestamp < m_currentViewRange.To + gridType.GridLineSpacing; fTimestamp += gridType.GridLineSpacing)
                {
                    double fGridPosition = getPixelPositionFromVirtual(fTimestamp - m_currentViewRange.From);
                    dc.DrawLine(m_backgroundGridPen, new Point(fGridPosition, yTopMost), new Point(fGridPosition, yBottomMost));
                }

                fStart = gridType.TextSpacing * Math.Truncate(m_currentViewRange.From / gridType.TextSpacing);
                for (double fTimestamp = fStart; fTimestamp < m_currentViewRange.To + gridType.TextSpacing; fTimestamp += gridType.TextSpacing)
                {
                    double fGridPosition = getPixelPositionFromVirtual(fTimestamp - m_currentViewRange.From);

                    dc.DrawLine(m_backgroundGridPen, new Point(fGridPosition, yTopMost), new Point(fGridPosition, yBottomMost));
                    // Labels are drawn only in the first pass over the rows, in the header band
                    // above row 0.
                    if (i == 0)
                    {
                        string sTimestamp = gridType.TextForTimestamp(fTimestamp);

                        FormattedText text = new FormattedText(
                          sTimestamp, CultureInfo.GetCultureInfo("en-us"), System.Windows.FlowDirection.LeftToRight,
                          new Typeface(new FontFamily("Segoe UI"),
                            FontStyles.Normal, FontWeights.Thin, FontStretch.FromOpenTypeStretch(5), new FontFamily("Verdana")), 16,
                          m_thickLinePenBrush);

                        // The label sits a third of the way down the header in the cut room and
                        // halfway down elsewhere, centred on its grid line.
                        if (AppInfo.GetProjectAs<Projects.CutRoomProject>() != null)
                        {
                            dc.DrawText(text, new Point(fGridPosition - text.Width / 2, TrackConstants.HeaderPanelHeight / 3 - text.Height / 2));
                        }
                        else
                        {
                            dc.DrawText(text, new Point(fGridPosition - text.Width / 2, TrackConstants.HeaderPanelHeight / 2 - text.Height / 2));
                        }

                    }
                }

                yTopMost += trackHeight + TrackConstants.TrackRowHeightDistance;
                yBottomMost += trackHeight + TrackConstants.TrackRowHeightDistance;
                yCenterpoint += trackHeight + TrackConstants.TrackRowHeightDistance;

            }//rows for loop end
        }

        /// <summary>
        /// Raises PropertyChanged with cached args, and only when there is at least one subscriber.
        /// </summary>
        private void firePropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null && _propertyChangedArgsCache != null)
            {
                if (!_propertyChangedArgsCache.ContainsKey(name))
                {
                    _propertyChangedArgsCache[name] = new PropertyChangedEventArgs(name);
                }
                var args = _propertyChangedArgsCache[name];
                handler(this, args);
            }
        }

        public double PlayerMarker
        {
            get
            {
                return m_fPlayerMarker;
            }
            // Setting the marker redraws at once; 0 hides it.
            set
            {
                m_fPlayerMarker = value;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Last cursor time seen during a selection drag; the mouse-move handler compares the edges
        /// against it.
        /// </summary>
        private double m_oldTimestamp;

        private bool m_bMouseInControl;

        private double m_fPlayerMarker;

        private Brush m_selectionLineBrush;

        SolidColorBrush m_thickLinePenBrush;

        SolidColorBrush m_playSelectionBrush;

        private double m_fSelectedCutMarkerDownPos = 0;

        SolidColorBrush m_cutSelectionBrush;
        SolidColorBrush m_cutSelectionHoverBrush;

        /// <summary>
        /// Collapses the stored selection to a point at the end of the longest track, without
        /// scrolling the view.
        /// </summary>
        internal void SetCursorToEnd()
        {
            double fMax = getMaxVirtualWidth();

            this.m_selectionRange.From = fMax;
            this.m_selectionRange.To = fMax;

            this.InvalidateVisual();
        }

        /// <summary>
        /// Collapses the stored selection to a point at 0, without scrolling the view.
        /// </summary>
        internal void SetCursorToHome()
        {
            this.m_selectionRange.From = 0;
            this.m_selectionRange.To = 0;

            this.InvalidateVisual();
        }

        /// <summary>
        /// Zooms by 1.1 and shifts the view so the time at fPosition stays at the same pixel. With
        /// xMin equal to oldMin, correction is (fPosition - oldMin) times (1 - newWidth /
        /// oldWidth). E.g. view 0..100, anchor 50, zoom in: width about 90.91, shift about 4.55,
        /// view about 4.55..95.45, and 50 stays at the centre.
        /// </summary>
        private void doZoom(bool bZoomIn, double fPosition)
        {
            Range oldRange = (Range)m_currentViewRange.Clone();

            if (bZoomIn)
            {
                m_fZoomFactorX *= 1.1;
            }
            else
            {
                m_fZoomFactorX /= 1.1;
            }
            clipZoomFactorX();
            updateViewRange(ActualWidth);

            double xPos = fPosition;
            double xMin = m_currentViewRange.From;
            double xMax = m_currentViewRange.To;
            double oldMin = oldRange.From;
            double oldMax = oldRange.To;

            double correction = xPos - xMin - (xPos - oldMin) * (xMax - xMin) / (oldMax - oldMin);
            m_currentViewRange.To += correction;
            m_currentViewRange.From += correction;

            // A view that would start before 0 is moved right to start at 0, keeping its width.
            if (m_currentViewRange.From < 0)
            {
                double xMaxRelativeToStart = m_currentViewRange.To - m_currentViewRange.From;
                m_currentViewRange.To = xMaxRelativeToStart;
                m_currentViewRange.From = 0;
            }

            // After a zoom the tool control's position is stale, so it is rebuilt at the next
            // render.
            m_refreshTrackToolControl = true;
            updateScrollbar();

            InvalidateVisual();

        }

        internal void ZoomIn()
        {
            // Zoom buttons anchor on the centre of the visible span, so the middle of the view
            // stays put.
            double position = ((m_currentViewRange.To - m_currentViewRange.From) / 2);
            doZoom(true, m_currentViewRange.From + position);
        }

        internal void ZoomOut()
        {
            double position = ((m_currentViewRange.To - m_currentViewRange.From) / 2);
            doZoom(false, m_currentViewRange.From + position);
        }

    } //TrackEditorCanvas
} //namespace
