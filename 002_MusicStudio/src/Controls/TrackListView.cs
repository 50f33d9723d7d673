/*
 * Shows music tracks in a list with per-row check, edit, delete and double-click actions, lets
 * rows be reordered by dragging, and accepts dropped files. Each row container is created here and
 * its button clicks are routed to static handlers, which find the owning list and pass the row
 * index to the subscribed delegates. A reorder drag goes through these steps: mouse down records
 * the start point and row, mouse move past the system drag distance starts DoDragDrop, drag enter
 * and drag over mark the hovered row and move a preview adorner, and drop calls Move on
 * ItemsSource. EndDragMode resets the drag state (m_draggedItem, m_draggedItemIndex,
 * m_dragHoveredItem, the adorner) that these handlers share. Dropped files are raised as a
 * bubbling OnFileDrop routed event with the paths.
 */
using MusicStudio.Classes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace MusicStudio.Controls
{
    /// <summary>
    /// Displays a list of tracks (including checkbox, track number, track length, track title, edit button, delete button)
    /// Allows reorder by Drag&amp;Drop
    /// </summary>
    [System.Windows.StyleTypedPropertyAttribute(Property="ItemContainerStyle", StyleTargetType=typeof(TrackListViewItem))]
    public class TrackListView : ListView
    {
        #region Private, protected, internal, constant values and fields

        /// <summary>
        /// Private data format name put on the drag DataObject, so drag handlers can tell an
        /// in-list reorder apart from files or other drag data.
        /// </summary>
        private static readonly string REORDER_FORMAT_MARKER = "TrackListView.Reorder";

        protected bool IsInDesignMode;
        /// <summary>
        /// Row picked up by the mouse down; non-null means a reorder drag may start on the next
        /// mouse move.
        /// </summary>
        private TrackListViewItem m_draggedItem = null;
        /// <summary>
        /// Row currently marked as under the drag cursor; kept so its marker can be cleared when
        /// the cursor moves on or the drag ends.
        /// </summary>
        private TrackListViewItem m_dragHoveredItem = null;
        /// <summary>
        /// Index of the dragged row, captured when the drag starts; -1 means no drag is in
        /// progress.
        /// </summary>
        private int m_draggedItemIndex = -1;
        /// <summary>
        /// Mouse position at button down, relative to this list; compared with later positions to
        /// detect the start of a drag.
        /// </summary>
        private Point dragStartPoint;
        private ItemEditHandler m_itemEditHandler = null;
        private ItemDoubleClickHandler m_itemDoubleClickHandler = null;
        private ItemDeleteHandler m_itemDeleteHandler = null;
        private ItemCheckedHandler m_itemCheckedHandler = null;
        /// <summary>
        /// Cached once found, and reused for every later adorner add and remove.
        /// </summary>
        private AdornerLayer adornerLayer;
        /// <summary>
        /// Preview of the dragged row; non-null only while a reorder drag shows an adorner.
        /// </summary>
        private DropPreviewAdorner overlayElement;

        #endregion

        #region Constructors and Finalizers

        public TrackListView()
        {
            // Recorded once at construction; it is not updated later.
            this.IsInDesignMode = DesignerProperties.GetIsInDesignMode(this);

            // virtualization with recycling
            VirtualizingStackPanel.SetVirtualizationMode(this, VirtualizationMode.Recycling);

            // ListView defaults with no Background!!! => make it hit-testable!
            if (this.Background == Control.BackgroundProperty.GetMetadata(this).DefaultValue)
                this.Background = Brushes.Transparent;

            // Only when no style is supplied: the container template is a bare ContentPresenter,
            // so each row shows only the ItemTemplate content, without ListViewItem chrome.
            if (this.ItemContainerStyle == null)
            {
                // trick to make the ItemTemplate be used
                Style st = new Style();
                ControlTemplate t = new ControlTemplate(typeof(TrackListViewItem));
                t.VisualTree = new FrameworkElementFactory(typeof(ContentPresenter));
                Setter s = new Setter(Control.TemplateProperty, t);
                st.Setters.Add(s);
                this.ItemContainerStyle = st;
            }
            m_draggedItem = null;
            m_draggedItemIndex = -1;
            m_dragHoveredItem = null;
            // Both dependency properties still hold their defaults here, so this normally starts
            // false; their setters turn AllowDrop on later.
            base.AllowDrop = this.AllowReorder || this.AllowFileDrop;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Create ansd returns the ListViewItem element that represents the item container 
        /// of the TrackListView to show each track in the playlist
        /// </summary>
        /// <returns>a TrackListViewItem</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Each container subscribes to its own button events. The handlers look up the owning
            // list at click time, so recycled containers still report to the right list.
            TrackListViewItem listViewItem = new TrackListViewItem();
            listViewItem.OnEditClicked += new TrackListViewItem.ItemButtonClickedHandler(delegate(TrackListViewItem item) { Item_OnEditClicked(item); });
            listViewItem.OnDeleteClicked += new TrackListViewItem.ItemButtonClickedHandler(delegate(TrackListViewItem item) { Item_OnDeleteClicked(item); });
            listViewItem.OnCheckedClicked += new TrackListViewItem.ItemButtonClickedHandler(delegate(TrackListViewItem item) { Item_OnCheckedClicked(item); });
            listViewItem.MouseDoubleClick += new MouseButtonEventHandler(Item_MouseDoubleClick);
            return listViewItem;
        }

        /// <summary>
        /// Reports a double-click to OnItemDoubleClick subscribers with the row's index. The index
        /// is checked against Items.Count, so a container that no longer maps to an item raises
        /// nothing.
        /// </summary>
        private void Item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TrackListViewItem listViewItem = (TrackListViewItem)sender;
            if (listViewItem == null)
                return;

            TrackListView list = Utils.FindAnchestor<TrackListView>(listViewItem, false);
            if (list == null)
                return;

            int index = list.GetIndexOfItem(listViewItem);
            if (list.m_itemDoubleClickHandler != null && index >= 0 && index < list.Items.Count)
                list.m_itemDoubleClickHandler(list, index);
        }

        /// <summary>
        /// Determine if the specified item (the track being displayed) is (or is eligible to be) its own ItemContainer.
        /// </summary>
        /// <param name="item">The object to check.</param>
        /// <returns>True if the item is its own container, False if not</returns>
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/system.windows.controls.itemscontrol.isitemitsowncontaineroverride.aspx"/>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already TrackListViewItem are used as their own containers, so
            // GetContainerForItemOverride, and the event wiring it does, is skipped for them.
            return (item is TrackListViewItem);
        }

        /// <summary>
        /// Forwards a row's edit click only when AllowEditTracks is set, a subscriber exists and
        /// the row resolves to an index within Items.
        /// </summary>
        private static void Item_OnEditClicked(TrackListViewItem item)
        {
            if (item == null)
                return;

            TrackListView list = Utils.FindAnchestor<TrackListView>(item, false);
            if (list == null || !list.AllowEditTracks)
                return;

            int index = list.GetIndexOfItem(item);
            if (list.m_itemEditHandler != null && index >= 0 && index < list.Items.Count)
                list.m_itemEditHandler(list, index);
        }

        /// <summary>
        /// Unlike edit, passes the row container itself rather than an index, and does no index
        /// check. AllowDeleteTracks must be true.
        /// </summary>
        private static void Item_OnDeleteClicked(TrackListViewItem item)
        {
            if (item == null)
                return;

            TrackListView list = Utils.FindAnchestor<TrackListView>(item, false);
            if (list == null || !list.AllowDeleteTracks)
                return;

            if (list.m_itemDeleteHandler != null)
                list.m_itemDeleteHandler(item);
        }

        /// <summary>
        /// Subscribers get the list's current item count, not the clicked row or its checked state.
        /// </summary>
        private static void Item_OnCheckedClicked(TrackListViewItem item)
        {
            if (item == null)
                return;

            TrackListView list = Utils.FindAnchestor<TrackListView>(item, false);
            if (list == null)
                return;

            if (list.m_itemCheckedHandler != null)
                list.m_itemCheckedHandler(list.Items.Count);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // Tracks leaving the selection have their flags cleared before base.OnSelectionChanged
            // runs. Added items get IsSelected set here as well.
            foreach (MusicTrack track in e.RemovedItems)
            {
                // Items in the selection change must be MusicTrack; any other type fails the
                // foreach cast.
                track.IsSelected = false;
                track.IsSingleSelectedItem = false;
            }
            foreach (MusicTrack track in e.AddedItems)
                track.IsSelected = true;

            // Recomputed after the base handler has updated SelectedItems. For example, selecting
            // two tracks sets both flags to false, and deselecting one of them sets the remaining
            // one to true. Each flag is assigned only when it differs.
            base.OnSelectionChanged(e);
            bool bSingleSelectedItem = (this.SelectedItems.Count == 1);
            foreach (MusicTrack track in this.SelectedItems)
            {
                if (track.IsSingleSelectedItem != bSingleSelectedItem)
                    track.IsSingleSelectedItem = bSingleSelectedItem;
            }
            this.InvalidateVisual();
        }

        /// <summary>
        /// Main UI thread handler called through MusicStreamer after a track change.
        /// We use to change and select the actual playing track in the current playlist.
        /// No internal update of any player state should occur here, since the audio player has already been updated!
        /// </summary>
        /// <remarks>
        /// This operation occurs by a background thread within the AudioInterface.
        /// But since the ObservableCollection<MusicTrack> is managed by a separate (UI) thread, we have to invoke the tracks list change on the main thread.
        /// </remarks>
        public void OnPlayerChangedTrack(object sender, RoutedPropertyChangedEventArgs<int> e)
        {
            // Computed now, before the dispatch, so it reflects the selection at the time of the
            // event. The selection follows the player only in single-select mode or when at most
            // one item is selected, so a multi-selection made by the user is kept.
            bool bDoChangeSelection = (this.SelectionMode == SelectionMode.Single || this.SelectedItems.Count < 2);

            if (e.OldValue == e.NewValue) // the streamer automatically restarted the track, so there is no tracklist change
                return;

            // because we are in a callback from a different thread, do the UI change in the UI/dispatcher thread
            //!!! but with |Dispatcher.BeginInvoke()| wait some time, bc. the UI update must occur _after_ the variables update !!!
            //    because the operation is already complex and can take some time => do it i a separate dispatcher ival

            this.Dispatcher.BeginInvoke((Action<int, int, bool>)((_index2Deselect, _index2Select, _bDoChangeSelection) =>
                {
                    // For example, OldValue 3 and NewValue 4 deselect the container at index 3,
                    // then select and focus the container at index 4. With virtualization,
                    // ContainerFromIndex returns null for rows that are not realized, and those
                    // rows are skipped.
                    ListViewItem listViewItem = null;
                    if (_index2Deselect >= 0 && _index2Deselect < this.Items.Count)
                    {
                        listViewItem = (this.ItemContainerGenerator.ContainerFromIndex(_index2Deselect) as ListViewItem);
                        if (listViewItem != null)
                        {
                            if (_bDoChangeSelection)
                                listViewItem.IsSelected = false;
                        }
                    }

                    if (_index2Select >= 0 && _index2Select < this.Items.Count)
                    {
                        listViewItem = (this.ItemContainerGenerator.ContainerFromIndex(_index2Select) as ListViewItem);
                        if (listViewItem != null)
                        {
                            if (_bDoChangeSelection)
                                listViewItem.IsSelected = true;
                            listViewItem.Focus();
                        }
                    }
                }), new object[] { e.OldValue, e.NewValue, bDoChangeSelection });
        }

        #endregion

        #region Custom Events

        /// <summary>
        /// Signatures of the custom events. The item events are stored in private delegate fields
        /// instead of routed events and are invoked directly by the static click handlers.
        /// </summary>
        public delegate void FileDropHandler(object sender, TrackListView.FileDropRoutedEventArgs e);
        public delegate void ItemEditHandler(TrackListView list, int itemIndex);
        public delegate void ItemDoubleClickHandler(TrackListView list, int itemIndex);
        public delegate void ItemDeleteHandler(TrackListViewItem item);
        public delegate void ItemCheckedHandler(int trackListCount);

        /// <summary>
        /// Bubble routing lets ancestors of the list handle file drops as well as direct
        /// subscribers.
        /// </summary>
        public static readonly RoutedEvent OnFileDropEvent = EventManager.RegisterRoutedEvent("OnFileDrop", RoutingStrategy.Bubble, typeof(FileDropHandler), typeof(TrackListView));

        public event FileDropHandler OnFileDrop
        {
            add { this.AddHandler(OnFileDropEvent, value); }
            remove { this.RemoveHandler(OnFileDropEvent, value); }
        }

        public event ItemEditHandler OnItemEdit
        {
            // The lock on the instance keeps concurrent add and remove from losing a handler
            // during the read-combine-write on the field. The other three item events below use
            // the same pattern.
            add { lock (this) m_itemEditHandler = (TrackListView.ItemEditHandler)Delegate.Combine(m_itemEditHandler, value); }
            remove { lock (this) m_itemEditHandler = (TrackListView.ItemEditHandler)Delegate.Remove(m_itemEditHandler, value); }
        }

        public event ItemDoubleClickHandler OnItemDoubleClick
        {
            add { lock (this) m_itemDoubleClickHandler = (TrackListView.ItemDoubleClickHandler)Delegate.Combine(m_itemDoubleClickHandler, value); }
            remove { lock (this) m_itemDoubleClickHandler = (TrackListView.ItemDoubleClickHandler)Delegate.Remove(m_itemDoubleClickHandler, value); }
        }

        public event ItemDeleteHandler OnItemDelete
        {
            add { lock (this) m_itemDeleteHandler = (TrackListView.ItemDeleteHandler)Delegate.Combine(m_itemDeleteHandler, value); }
            remove { lock (this) m_itemDeleteHandler = (TrackListView.ItemDeleteHandler)Delegate.Remove(m_itemDeleteHandler, value); }
        }

        public event ItemCheckedHandler OnItemChecked
        {
            add { lock (this) m_itemCheckedHandler = (TrackListView.ItemCheckedHandler)Delegate.Combine(m_itemCheckedHandler, value); }
            remove { lock (this) m_itemCheckedHandler = (TrackListView.ItemCheckedHandler)Delegate.Remove(m_itemCheckedHandler, value); }
        }

        public class FileDropRoutedEventArgs : RoutedEventArgs
        {
            public FileDropRoutedEventArgs(RoutedEvent routedEvent, string[] aDroppedPaths) : base(routedEvent)
            {
                this.DroppedPaths = aDroppedPaths;
            }

            public FileDropRoutedEventArgs(RoutedEvent routedEvent, object source, string[] aDroppedPaths) : base(routedEvent, source)
            {
                this.DroppedPaths = aDroppedPaths;
            }

            /// <summary>
            /// Paths taken from the FileDrop data format. OnDrop raises the event only when at
            /// least one path is present.
            /// </summary>
            public string[] DroppedPaths { get; set; }
        }

        #endregion

        #region Properties and Indexers

        #region AllowReorder

        public static readonly DependencyProperty AllowReorderProperty = DependencyProperty.Register("AllowReorder", typeof(bool), typeof(TrackListView), new PropertyMetadata(false, OnAllowReorderPropertyChanged));

        /// <summary>
        /// Runs the CLR setter so that values set through XAML, bindings or styles also turn on
        /// base.AllowDrop. Setting the same value again does not raise the change callback again,
        /// so this does not recurse.
        /// </summary>
        protected static void OnAllowReorderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TrackListView)d).AllowReorder = (bool)e.NewValue;
        }

        [Description("Gets or sets a value that indicates whether list items can be reordered by Drap&Drop or not.")]
        [Category("Behavior")]
        public bool AllowReorder
        {
            get { return (bool)GetValue(AllowReorderProperty); }
            set
            {
                SetValue(AllowReorderProperty, value);
                // OR-ing means clearing AllowReorder never turns base.AllowDrop off; only the new
                // AllowDrop setter recomputes it.
                base.AllowDrop |= value;
            }
        }

        #endregion AllowReorder

        #region AllowFileDrop

        public static readonly DependencyProperty AllowFileDropProperty = DependencyProperty.Register("AllowFileDrop", typeof(bool), typeof(TrackListView), new PropertyMetadata(false, OnAllowFileDropPropertyChanged));

        public static void OnAllowFileDropPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TrackListView)d).AllowFileDrop = (bool)e.NewValue;
        }

        [Description("Gets or sets a value that indicates whether files or folders can be dropped to the list (OnFileDrop events are fired) or not.")]
        [Category("Behavior")]
        public bool AllowFileDrop
        {
            get { return (bool)GetValue(AllowFileDropProperty); }
            set
            {
                SetValue(AllowFileDropProperty, value);
                // Same rule as AllowReorder: enabling file drop turns drop support on, and
                // disabling it leaves base.AllowDrop as it is.
                base.AllowDrop |= value;
            }
        }

        #endregion AllowFileDrop

        #region DisplayAdornerOnReorder

        /// <summary>
        /// Defaults to true. When false, AddAdornerLayer creates no preview, and reordering still
        /// works.
        /// </summary>
        public static readonly DependencyProperty DisplayAdornerOnReorderProperty = DependencyProperty.Register("DisplayAdornerOnReorder", typeof(bool), typeof(TrackListView), new UIPropertyMetadata(true));

        [Category("Behavior")]
        [Description("Gets or sets a value that indicates whether the currently dragged list item is displayed near the mouse pointer while reordering or not.")]
        public bool DisplayAdornerOnReorder
        {
            get { return (bool)GetValue(DisplayAdornerOnReorderProperty); }
            set { SetValue(DisplayAdornerOnReorderProperty, value); }
        }

        #endregion DisplayAdornerOnReorder

        #region AdornerStyle

        public static readonly DependencyProperty AdornerStyleProperty = DependencyProperty.Register("AdornerStyle", typeof(Style), typeof(TrackListView), new PropertyMetadata(null, OnAdornerStylePropertyChanged));

        protected static void OnAdornerStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TrackListView)d).AdornerStyle = (Style)e.NewValue;
        }

        [Description("Gets or sets the style of the DropPreviewAdorner.")]
        [Category("Behavior")]
        public Style AdornerStyle
        {
            get { return (Style)GetValue(AdornerStyleProperty); }
            set
            {
                // Applies the style at once to a preview that is already shown; later previews
                // read it in AddAdornerLayer.
                SetValue(AdornerStyleProperty, value);
                if (overlayElement != null)
                    overlayElement.Style = value;
            }
        }

        #endregion AdornerStyle

        #region AllowDrop => AllowReorder || AllowFileDrop

        /// <summary>
        /// A virtual property to merge the standard AllowDrop property and who opur new ones: AllowReorder, AllowFileDrop
        /// </summary>
        public new bool AllowDrop
        {
            get
            {
                // Hides the base property only when accessed through a TrackListView reference;
                // code using a base-class reference reads base.AllowDrop directly.
                return base.AllowDrop || this.AllowReorder || this.AllowFileDrop;
            }
            set
            {
                // Dropping cannot be switched off while either flag is set. For example, with
                // AllowReorder true, setting AllowDrop to false still leaves base.AllowDrop true.
                base.AllowDrop = value || this.AllowReorder || this.AllowFileDrop;
            }
        }
        #endregion

        #region AllowEditTracks

        public static readonly DependencyProperty AllowEditTracksProperty = DependencyProperty.Register("AllowEditTracks", typeof(bool), typeof(TrackListView), new UIPropertyMetadata(false));

        [Description("Gets or sets a value that indicates whether a list item displays an edit button and throws an edit event or not.")]
        [Category("Behavior")]
        public bool AllowEditTracks
        {
            get { return (bool)GetValue(AllowEditTracksProperty); }
            set { SetValue(AllowEditTracksProperty, value); }
        }

        #endregion AllowEditTracks

        #region AllowDeleteTracks

        /// <summary>
        /// Defaults to true, unlike edit and uncheck. Item_OnDeleteClicked checks this flag before
        /// notifying subscribers.
        /// </summary>
        public static readonly DependencyProperty AllowDeleteTracksProperty = DependencyProperty.Register("AllowDeleteTracks", typeof(bool), typeof(TrackListView), new UIPropertyMetadata(true));

        [Category("Behavior")]
        [Description("Gets or sets a value that indicates whether a list item displays a delete button and throws an delete event or not.")]
        public bool AllowDeleteTracks
        {
            get { return (bool)GetValue(AllowDeleteTracksProperty); }
            set { SetValue(AllowDeleteTracksProperty, value); }
        }

        #endregion AllowDeleteTracks

        #region AllowUnCheckTracks

        public static readonly DependencyProperty AllowUnCheckTracksProperty = DependencyProperty.Register("AllowUnCheckTracks", typeof(bool), typeof(TrackListView), new UIPropertyMetadata(false));

        [Description("Gets or sets a value that indicates whether a list item displays a checkbox to toggle its selection or not.")]
        [Category("Behavior")]
        public bool AllowUnCheckTracks
        {
            get { return (bool)GetValue(AllowUnCheckTracksProperty); }
            set { SetValue(AllowUnCheckTracksProperty, value); }
        }

        #endregion AllowUnCheckTracks

        #endregion

        #region IDragContainer implementation

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // A Shift or Ctrl key held on either side means the click is a range or toggle
            // selection, so no drag is armed and any leftover drag state is cleared.
            if (!this.AllowReorder || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                this.EndDragMode();
            }
            else
            {
                dragStartPoint = e.GetPosition(this);
                // May be null when the click is outside any row; OnPreviewMouseMove then does
                // nothing.
                m_draggedItem = Utils.FindAnchestor<TrackListViewItem>((DependencyObject)e.OriginalSource, false);
            }
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (m_draggedItem != null)
            {
                // The button was released without an up event reaching this list, so the armed
                // drag is abandoned.
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    EndDragMode();
                }
                else
                {
                    Point position = e.GetPosition(this);

                    // A drag starts only once the pointer moves past the system minimum distance
                    // on either axis. For example, with a minimum of 4, a move of 3 pixels on both
                    // axes does not start a drag, while 5 pixels on one axis does.
                    Vector diff = this.dragStartPoint - position;
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        // The preview is placed at the current pointer position and follows the
                        // pointer from the drag events.
                        AddAdornerLayer(position);
                        if (m_draggedItem != null)
                        {
                            m_draggedItem.IsBeingDragged = true;
                            m_draggedItemIndex = this.GetIndexOfItem(m_draggedItem);
                        }

                        DataObject data = new DataObject(REORDER_FORMAT_MARKER, m_draggedItem);
                        // DoDragDrop blocks until the drop or cancel completes, so the lines after
                        // it run only once the whole drag is over.
                        DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
                        e.Handled = true;
                        this.CaptureMouse();
                    }
                }
            }
            base.OnPreviewMouseMove(e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Every button release resets the drag state, whether or not a drag actually started.
            this.EndDragMode();
            base.OnPreviewMouseLeftButtonUp(e);
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            // Reorder data is accepted only while AllowReorder is set; otherwise the effect is
            // None, which shows the no-drop cursor. The same hover and adorner updates repeat on
            // every drag over.
            if (e.Data.GetDataPresent(REORDER_FORMAT_MARKER))
            {
                e.Handled = true;
                if (this.AllowReorder)
                {
                    this.UpdateHoveredItemOnDragMode(e.GetPosition(this));
                    this.UpdateAdornerPosition(e.GetPosition(this));
                }
                else
                    e.Effects = DragDropEffects.None;
                return;
            }
            // File drags are marked handled here so the base class does not process them; the
            // effect is None when file drops are disabled.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Handled = true;
                if (!this.AllowFileDrop)
                    e.Effects = DragDropEffects.None;
                return;
            }
            base.OnDragEnter(e);
        }

        /// <summary>
        /// Scrolls one line when the pointer is within 10% of the dragged row's height from the top
        /// or bottom edge. For example, with a 30-pixel row the band is 3 pixels: Y below 3 scrolls
        /// up, and Y above ActualHeight minus 3 scrolls down.
        /// </summary>
        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(REORDER_FORMAT_MARKER) && m_draggedItem != null)
            {
                double position = e.GetPosition(this).Y;
                // Depends on m_draggedItem, so automatic scrolling happens only for drags that
                // started in this list instance.
                double scrollFactor = m_draggedItem.ActualHeight * 0.10;

                if (position < scrollFactor)
                    ScrollBar.LineUpCommand.Execute(null, m_draggedItem);
                else if (position > this.ActualHeight - scrollFactor)
                    ScrollBar.LineDownCommand.Execute(null, m_draggedItem);
            }
            base.OnPreviewDragOver(e);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(REORDER_FORMAT_MARKER))
            {
                e.Handled = true;
                if (this.AllowReorder)
                {
                    this.UpdateHoveredItemOnDragMode(e.GetPosition(this));
                    this.UpdateAdornerPosition(e.GetPosition(this));
                }
                else
                    e.Effects = DragDropEffects.None;
                return;
            }
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Handled = true;
                if (!this.AllowFileDrop)
                    e.Effects = DragDropEffects.None;
                return;
            }
            base.OnDragOver(e);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            if (this.AllowReorder && e.Data.GetDataPresent(REORDER_FORMAT_MARKER))
            {
                // The dragged row comes from the data object, not from m_draggedItem.
                TrackListViewItem draggedItem = e.Data.GetData(REORDER_FORMAT_MARKER) as TrackListViewItem;
                if (draggedItem == null)
                    return;

                TrackListViewItem hitTargetItem = this.GetItemAtPosition(e.GetPosition(this), true);
                // Only rows that belong to this list are reordered; a row from another
                // TrackListView is ignored.
                if (this != Utils.FindAnchestor<TrackListView>(draggedItem, false))
                    return;

                int oldIndex = this.GetIndexOfItem(draggedItem);
                int newIndex = this.GetIndexOfItem(hitTargetItem);
                // A drop on empty space below the rows finds no row, so the track moves to the
                // end. For example, with 5 items the new index is 4. With an empty list there is
                // nothing to move.
                if (newIndex < 0)
                {
                    newIndex = this.Items.Count - 1;
                    if (newIndex < 0)
                        return;
                }

                if (oldIndex != newIndex)
                {
                    // ItemsSource must expose a public Move(int, int) method, which
                    // ObservableCollection<T> provides. Moving the source item reorders the rows
                    // through collection change notification. For example, moving index 1 to index
                    // 3 puts the track in slot 3 and shifts the tracks at 2 and 3 up by one.
                    this.ItemsSource.GetType().GetMethod("Move").Invoke(this.ItemsSource, new Object[] { oldIndex, newIndex });
                    e.Handled = true;
                    return;
                }
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Handled = true;
                if (!this.AllowFileDrop)
                    return;

                // The FileDrop format is expected to hold a string array of paths; other content
                // or an empty array is ignored.
                string[] aDroppedPaths = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (aDroppedPaths == null || aDroppedPaths.Length == 0)
                    return;
                this.RaiseEvent(new FileDropRoutedEventArgs(OnFileDropEvent, aDroppedPaths));
            }

            base.OnDrop(e);
        }

        /// <summary>
        /// The parameter hides the dragStartPoint field; it is the current pointer position passed
        /// in by OnPreviewMouseMove.
        /// </summary>
        protected void AddAdornerLayer(Point dragStartPoint)
        {
            if (!this.DisplayAdornerOnReorder || m_draggedItem == null)
                return;
       
            overlayElement = new DropPreviewAdorner(this, m_draggedItem, dragStartPoint);
            if (overlayElement == null)
                return;
            overlayElement.Style = this.AdornerStyle;

            // The layer comes from the nearest AdornerDecorator above this list. If none exists,
            // the preview is created but not shown.
            if (adornerLayer == null)
                adornerLayer = AdornerLayer.GetAdornerLayer(this);
            if (adornerLayer != null)
                adornerLayer.Add(overlayElement);
        }

        protected void UpdateAdornerPosition(Point currentPositionInListView)
        {
            if (overlayElement == null)
                return;
            // Both offsets are in list coordinates. Each setter calls UpdatePosition, so the layer
            // is updated twice for one move.
            overlayElement.LeftOffset = currentPositionInListView.X;
            overlayElement.TopOffset = currentPositionInListView.Y;
        }

        /// <summary>
        /// Marks the row under the pointer with IsUnderDragCursor and a drop direction, and clears
        /// the marks on the row hovered before. It returns early while the pointer stays over the
        /// same row.
        /// </summary>
        private void UpdateHoveredItemOnDragMode(Point posInsideListView)
        {
            TrackListViewItem itemToHover = this.GetItemAtPosition(posInsideListView);

            if (itemToHover == m_dragHoveredItem)
                return;

            if (itemToHover != null)
            {
                if (!itemToHover.IsUnderDragCursor)
                    itemToHover.IsUnderDragCursor = true;

                if (itemToHover != m_draggedItem)
                {
                    int itemToHoverIndex = this.GetIndexOfItem(itemToHover);
                    // The direction compares indexes. For example, with the dragged row at index
                    // 2, hovering index 0 gives Before and hovering index 5 gives After. Hovering
                    // the dragged row itself keeps its current position value.
                    TrackListViewItem.ItemDropPositions newPosition = TrackListViewItem.ItemDropPositions.None;
                    if (m_draggedItemIndex >= 0 && itemToHoverIndex >= 0)
                    {
                        if (itemToHoverIndex < m_draggedItemIndex)
                            newPosition = TrackListViewItem.ItemDropPositions.Before;
                        else if (itemToHoverIndex > m_draggedItemIndex)
                            newPosition = TrackListViewItem.ItemDropPositions.After;
                    }
                    if (newPosition != itemToHover.ItemDropPosition)
                        itemToHover.ItemDropPosition = newPosition;
                }
            }

            // The old row is cleared after the new one is marked, so the marks never disappear
            // while the pointer moves between adjacent rows.
            if (m_dragHoveredItem != null && m_dragHoveredItem.IsUnderDragCursor)
            {
                m_dragHoveredItem.IsUnderDragCursor = false;
                m_dragHoveredItem.ItemDropPosition = TrackListViewItem.ItemDropPositions.None;
            }

            m_dragHoveredItem = itemToHover;
        }

        /// <summary>
        /// Resets all drag state and visuals. It is safe to call when no drag is active, because
        /// each step checks for null or capture first.
        /// </summary>
        private void EndDragMode()
        {
            if (this.IsMouseCaptured)
                this.ReleaseMouseCapture();

            if (overlayElement != null && adornerLayer != null)
                adornerLayer.Remove(overlayElement);
            overlayElement = null;

            if (m_draggedItem != null)
                m_draggedItem.IsBeingDragged = false;
            m_draggedItem = null;
            m_draggedItemIndex = -1;

            if (m_dragHoveredItem != null)
            {
                m_dragHoveredItem.IsUnderDragCursor = false;
                m_dragHoveredItem.ItemDropPosition = TrackListViewItem.ItemDropPositions.None;
            }
            m_dragHoveredItem = null;
        }

        public int GetIndexOfItem(TrackListViewItem item)
        {
            if (item == null)
                return -1;

            // Returns UnsetValue when the argument is not a generated container, for example an
            // element inside a row. The code then looks for the enclosing TrackListViewItem in the
            // visual tree and tries again.
            object itemValue = this.ItemContainerGenerator.ItemFromContainer(item);
            if (itemValue == null || itemValue == DependencyProperty.UnsetValue)
            {
                // maybe the track was dropped on a track's content
                TrackListViewItem parent = Utils.FindAnchestor<TrackListViewItem>(VisualTreeHelper.GetParent(item), true);
                if (parent != null)
                    itemValue = this.ItemContainerGenerator.ItemFromContainer(parent);
            }
            if (itemValue == null || itemValue == DependencyProperty.UnsetValue)
                return -1;

            // Returns -1 when the item is no longer in Items, the same result as an unresolved
            // container.
            return this.Items.IndexOf(itemValue);
        }

        public TrackListViewItem GetItemAtPosition(Point point, bool bReturnTopMost = false)
        {
            // The point is first hit-tested as relative to this list. If nothing is hit, it is
            // treated as a screen point and converted. A point outside the list resolves to no
            // row.
            UIElement uiElement = this.InputHitTest(point) as UIElement;
            if (uiElement == null)
                uiElement = this.InputHitTest(this.PointFromScreen(point)) as UIElement;
            if (uiElement == null)
                return null;

            return Utils.FindAnchestor<TrackListViewItem>(uiElement, bReturnTopMost);
        }

        #endregion IDragEnabledItemsControl implementation

        #region DropPreviewAdorner - inner class

        /// <summary>
        /// Shows a live picture of the dragged row that follows the pointer. It draws one
        /// hit-test-invisible rectangle and places it through a translate transform instead of
        /// through layout.
        /// </summary>
        protected class DropPreviewAdorner : Adorner
        {
            private UIElement m_Child;
            private Point m_TopLeftOffset = new Point(0d, 0d);

            public DropPreviewAdorner(UIElement adornedElement, TrackListViewItem previewedItem, Point initialPosition)
            : base(adornedElement)
            {
                Rectangle previewRectangle = new Rectangle();
                // A VisualBrush repaints from the row itself, so the preview reflects the row's
                // current look. The size is fixed to the row's rendered size when the adorner is
                // created.
                previewRectangle.Fill = new VisualBrush(previewedItem);
                previewRectangle.Width = previewedItem.RenderSize.Width;
                previewRectangle.Height = previewedItem.RenderSize.Height;
                // Keeps the preview from being returned by InputHitTest, so GetItemAtPosition
                // finds the row under the pointer and not the preview.
                previewRectangle.IsHitTestVisible = false;
                m_Child = previewRectangle;

                m_TopLeftOffset = initialPosition;

            }

            protected override Size MeasureOverride(Size constraint)
            {
                m_Child.Measure(constraint);
                return m_Child.DesiredSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                m_Child.Arrange(new Rect(finalSize));       
                return finalSize;
            }

            protected override Visual GetVisualChild(int index)
            {
                // The index is ignored because VisualChildrenCount is always 1.
                return m_Child;
            }

            protected override int VisualChildrenCount
            {
                get { return 1; }
            }

            public double LeftOffset
            {
                get { return this.m_TopLeftOffset.X; }
                set
                {
                    this.m_TopLeftOffset.X = value;
                    UpdatePosition();
                }
            }

            public double TopOffset
            {
                get { return this.m_TopLeftOffset.Y; }
                set
                {
                    this.m_TopLeftOffset.Y = value;
                    UpdatePosition();
                }
            }

            private void UpdatePosition()
            {
                // Asking the layer to update the adorned element makes it ask for
                // GetDesiredTransform again, which picks up the new offsets.
                AdornerLayer adornerLayer = this.Parent as AdornerLayer;
                if (adornerLayer != null)
                    adornerLayer.Update(this.AdornedElement);
            }

            public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
            {
                GeneralTransformGroup result = new GeneralTransformGroup();
                result.Children.Add(base.GetDesiredTransform(transform));
                // The translation is added after the layer's own transform. For example, offsets
                // (120, 45) draw the preview's top-left corner at (120, 45) inside the list.
                result.Children.Add(new TranslateTransform(this.LeftOffset, this.TopOffset));
                return result;
            }
        }

        #endregion DropPreviewAdorner - inner class
    }
}
