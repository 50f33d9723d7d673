/*
 * Wraps the track editor canvas `EditorControl` in a user control and passes nearly every property
 * and command straight through to the canvas or to its `TrackManager`. Clipboard, undo and redo
 * state all live on that manager, so this control keeps no copy of them. The scroll bar and the
 * canvas are kept in step both ways: the canvas reports its view range and maximum, and scroll bar
 * drags write the new offset back to the canvas. Selection changes on the canvas are re-raised as
 * this control's own `PropertyChanged` notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using MusicStudio.Classes.Editor;
using Range = MusicStudio.Classes.Editor.Range;
using MusicStudio.Dialogs;
using MusicStudio.Pages.Editor.Dialogs;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MusicStudio.Pages.Editor
{
    /// <summary>
    /// Interaction logic for EditTracksEditor.xaml
    /// </summary>
    public partial class EditTracksEditor : UserControl, INotifyPropertyChanged
    {
        private bool m_bShowTimeline;
        private bool m_bShowScrollbar;                
        /// <summary>
        /// Name used when a selection range change on the canvas is re-raised from this control.
        /// </summary>
        public static readonly string SelectionRangePropertyName = "SelectionRange";
        /// <summary>
        /// One event-args object per property name, built on first use and reused for every later
        /// notification of that name.
        /// </summary>
        private readonly Dictionary<string, PropertyChangedEventArgs> _propertyChangedArgsCache = new Dictionary<string, PropertyChangedEventArgs>();
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Default layout keeps the scroll bar visible; the three subscriptions tie the scroll bar
        /// and the canvas together and forward canvas property changes.
        /// </summary>
        public EditTracksEditor()
        {
            InitializeComponent();

            m_bShowTimeline = true;
            m_bShowScrollbar = true;           

            ScrollBar.Scroll += new System.Windows.Controls.Primitives.ScrollEventHandler(ScrollBar_Scroll);
            EditorControl.ScrollbarRangeChanged += new TrackEditorCanvas.ScrollbarRangeChangedEventHandler(EditorControl_ScrollbarRangeChanged);
            EditorControl.PropertyChanged += new PropertyChangedEventHandler(EditorControl_PropertyChanged);
        }

        /// <summary>
        /// The handlers are wired even when the scroll bar is collapsed, so the canvas can still
        /// push range updates to it.
        /// </summary>
        public EditTracksEditor(bool showTimeline, bool showScrollbar)
        {
            InitializeComponent();

            m_bShowTimeline = showTimeline;
            m_bShowScrollbar = showScrollbar;
            if (m_bShowScrollbar == false)
            {
                ScrollBar.Visibility = Visibility.Collapsed;
            }
            ScrollBar.Scroll += new System.Windows.Controls.Primitives.ScrollEventHandler(ScrollBar_Scroll);
            EditorControl.ScrollbarRangeChanged += new TrackEditorCanvas.ScrollbarRangeChangedEventHandler(EditorControl_ScrollbarRangeChanged);
            EditorControl.PropertyChanged += new PropertyChangedEventHandler(EditorControl_PropertyChanged);
        }

        public bool OnlySingleRow { get { return EditorControl.OnlySingleRow; } set { EditorControl.OnlySingleRow = value; } }
        public bool CanDoRedo { get { return EditorControl.TrackManager.CanDoRedo; } }
        public bool CanDoUndo { get { return EditorControl.TrackManager.CanDoUndo; } }
        /// <summary>
        /// Paste is offered only when something has been copied or cut and the selection is a
        /// single point rather than a span, because `Paste` inserts at `SelectionRange.From`.
        /// </summary>
        public bool CanPaste { get { return ((CopyPasteBuffer != null) && (EditorControl.SelectionRange.IsPoint == true)); } }

        /// <summary>
        /// Overwrites any earlier buffer with the tracks taken from the current selection span; a
        /// null result makes `CanPaste` false.
        /// </summary>
        public void Copy()
        {
            CopyPasteBuffer = EditorControl.TrackManager.CopyTrack(EditorControl.TracksInSelection, EditorControl.SelectionRange);         
        }

        public bool Paste()
        {
            // Hands the manager the result of `CloneCopyPasteBuffer` rather than `CopyPasteBuffer`
            // itself, together with the selected rows, and returns the manager's success flag.
            return EditorControl.TrackManager.PasteTrack(EditorControl.SelectedTrack, EditorControl.SelectionRange.From, EditorControl.TrackManager.CloneCopyPasteBuffer(), EditorControl.SelectedRows);            
        }

        public void Cut()
        {
            // Like `Copy`, but the buffer receives what `CutTrack` returns, which replaces the
            // previous clipboard content.
            CopyPasteBuffer = EditorControl.TrackManager.CutTrack(EditorControl.TracksInSelection, EditorControl.SelectionRange);            
        }

        /// <summary>
        /// The buffer is stored on the track manager, not on this control, so any code holding the
        /// same manager sees and changes the same content.
        /// </summary>
        public List<Track> CopyPasteBuffer
        {
            get
            {
                return EditorControl.TrackManager.CopyPasteBuffer;
            }
            set
            {
                EditorControl.TrackManager.CopyPasteBuffer = value;
            }
        }

        public void CutMarker()
        {
            EditorControl.SetCutMarker();
        }

        public void AutoCutMarker(double volumeLevel, double minDuration)
        {
            // A zero or negative minimum duration leaves the cut markers untouched instead of
            // reaching the canvas.
            if (minDuration <= 0)
            {
                return;
            }
            EditorControl.AutoCutMarker(volumeLevel, minDuration);
        }

        public bool IsMoveCutMarker()
        {
            return EditorControl.IsMoveCutMarker();
        }

        public Track FindTrackOnSelectionPosition()
        {
            return EditorControl.FindTrackOnSelectionPosition();
        }

        public void ClearUndoStack()
        {
            EditorControl.TrackManager.ClearUndoStack();
        }

        public void Redo()
        {
            EditorControl.TrackManager.Redo();
        }

        public void Undo()
        {
            EditorControl.TrackManager.Undo();
        }

        /// <summary>
        /// Only selection changes are forwarded; every other canvas property change stops here.
        /// </summary>
        void EditorControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(TrackEditorCanvas.SelectionRangePropertyName))
            {
                firePropertyChanged(EditTracksEditor.SelectionRangePropertyName);
            }
        }

        /// <summary>
        /// The scroll position is read from the canvas's current offset, because the event carries
        /// only the view range and the maximum.
        /// </summary>
        void EditorControl_ScrollbarRangeChanged(TrackEditorCanvas sender, double fViewRange, double fMax)
        {
            ScrollBar.ViewportSize = fViewRange;
            ScrollBar.Value = EditorControl.ScrollbarOffset;
            ScrollBar.Maximum = fMax;
        }

        /// <summary>
        /// Scroll bar drags flow back into the canvas, which completes the two-way link with
        /// `EditorControl_ScrollbarRangeChanged`.
        /// </summary>
        void ScrollBar_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {
            EditorControl.ScrollbarOffset = e.NewValue;
        }

        /// <summary>
        /// Setting this replaces the canvas's collection itself, so later edits to the assigned
        /// collection act on what the canvas uses.
        /// </summary>
        public ObservableCollection<Track> TrackList
        {
            get
            {
                return EditorControl.TrackList;
            }
            set
            {
                EditorControl.TrackList = value;
            }
        }

        public Track SelectedTrack
        {
            get
            {
                return EditorControl.SelectedTrack;
            }
            set
            {
                EditorControl.SelectedTrack = value;
            }
        }

        public List<Track> TracksInSelection
        {
            get 
            {
                return EditorControl.TracksInSelection;
            }
        }

        public List<int> SelectedRows
        {
            get
            {
                return EditorControl.SelectedRows;
            }
        }

        public void CreateUndoPoint()
        {
            EditorControl.TrackManager.CreateUndoPoint();
        }

        public TrackEditorManager TrackManager
        {
            get
            {
                return EditorControl.TrackManager;
            }            
        }

        /// <summary>
        /// Reads and writes the canvas selection; changes made through it come back out as a
        /// `SelectionRange` notification via `EditorControl_PropertyChanged`.
        /// </summary>
        public Range SelectedRange
        {
            get
            {
                return EditorControl.SelectionRange;
            }
            set
            {
                EditorControl.SelectionRange = value;
            }
        }

        public List<double> CutMarkers
        {
            get
            {
                return EditorControl.CutMarkers;
            }
            set
            {
                EditorControl.CutMarkers = value;
            }
        }
        public double GetTimestamp()
        {
            return EditorControl.GetTimestamp();
        }

        public double GetCurrentTimestamp()
        {
            return EditorControl.GetCurrentTimestamp();
        }


        /// <summary>
        /// Does nothing when nobody is subscribed, so no args object is created until there is a
        /// listener.
        /// </summary>
        private void firePropertyChanged(string name)
        {
            // The handler is copied to a local first so an unsubscribe between the null check and
            // the call cannot leave a null delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null || _propertyChangedArgsCache == null)
            {
                return;
            }
            // On the first call for a name the args are created and stored; later calls reuse that
            // stored instance.
            if (!_propertyChangedArgsCache.ContainsKey(name))
            {
                _propertyChangedArgsCache[name] = new PropertyChangedEventArgs(name);
            }

            handler(this, _propertyChangedArgsCache[name]);
        }

        public double PlayerMarker
        {
            get
            {
                return EditorControl.PlayerMarker;
            }
            set
            {
                EditorControl.PlayerMarker = value;
            }
        }

        internal void ZoomAll()
        {
            EditorControl.ZoomAll();
        }

        internal void MarkAll()
        {
            EditorControl.MarkAll();
        }

        internal double GetMaxDuration()
        {
            return EditorControl.GetMaxDuration();
        }

        internal void SetCursorToHome()
        {
            EditorControl.SetCursorToHome();
        }
        
        internal void SetCursorToEnd()
        {
            EditorControl.SetCursorToEnd();
        }
        
        internal void ZoomOut()
        {
            EditorControl.ZoomOut();
        }
        
        internal void ZoomIn()
        {
            EditorControl.ZoomIn();
        }
    }
}
