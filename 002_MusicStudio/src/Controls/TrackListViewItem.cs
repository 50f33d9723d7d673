namespace MusicStudio.Controls {
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media.Animation;
    using System.Windows.Input;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    using Common;
    using Ash_Lang2.Interop;

    /// <summary>
    /// Each named part is optional: OnApplyTemplate looks each one up by name and skips it when the
    /// template lacks it or it has another type, so a renamed part silently loses its handler and
    /// visibility binding.
    /// </summary>
    [TemplatePart(Name = "PART_EditButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_CheckBox", Type = typeof(CheckBox))]
    [TemplateVisualState(Name = "MouseOverOnDrag", GroupName = "DraggingStates")]
    [TemplateVisualState(Name = "NotSingleSelected", GroupName = "ItemSelectionStates")]
    [TemplateVisualState(Name = "DropNoWhere", GroupName = "ItemDropPosition")]
    [TemplateVisualState(Name = "NotDragged", GroupName = "DraggingStates")]
    [TemplateVisualState(Name = "Dragged", GroupName = "DraggingStates")]
    [TemplatePart(Name = "PART_DeleteButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_ReorderMark", Type = typeof(ButtonBase))]
    [TemplateVisualState(Name = "SingleSelected", GroupName = "ItemSelectionStates")]
    [TemplateVisualState(Name = "DropBefore", GroupName = "ItemDropPosition")]
    [TemplateVisualState(Name = "DropAfter", GroupName = "ItemDropPosition")]
    public class TrackListViewItem : ListViewItem {
        #region DependencyProperties
        /// <summary>
        /// Defines where an item should be dropped, according to the position over the item on drop.
        /// </summary>
        public enum ItemDropPositions {
            /// <summary>
            /// The item has no position: it should not be dropped or should not be
            /// highlighted.
            /// </summary>
            None,

            /// <summary>
            /// The item is before the target item: the dragged item should be inserted before.
            /// </summary>
            Before,

            /// <summary>
            /// The item is after the target item: the dragged item should be inserted after.
            /// </summary>
            After
        };

        /// <summary>
        /// Registered as attached properties, but the CLR wrappers below call SetValue on this
        /// instance, so setting the value from XAML or a binding skips the wrapper and no visual
        /// state change happens.
        /// </summary>
        public static readonly DependencyProperty IsBeingDraggedProperty =
            DependencyProperty.RegisterAttached("IsBeingDragged", typeof(bool), typeof(TrackListViewItem),
                new UIPropertyMetadata(false));

        public static readonly DependencyProperty IsUnderDragCursorProperty =
            DependencyProperty.RegisterAttached("IsUnderDragCursor", typeof(bool), typeof(TrackListViewItem),
                new UIPropertyMetadata(false));

        public static readonly DependencyProperty ItemDropPositionProperty =
            DependencyProperty.RegisterAttached("ItemDropPosition", typeof(ItemDropPositions), typeof(TrackListViewItem),
                new UIPropertyMetadata(ItemDropPositions.None));

        public static readonly DependencyProperty IsSingleSelectedItemProperty =
            DependencyProperty.RegisterAttached("IsSingleSelectedItem", typeof(bool), typeof(TrackListViewItem),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value that indicates whether the list item is currently dragged or not.
        /// </summary>
        [Description("Gets or sets a value that indicates whether the list item is currently dragged or not.")]
        [Category("Behavior")]
        public bool IsBeingDragged {
            get {
                return (bool)GetValue(IsBeingDraggedProperty);
            }
            set {
                SetValue(IsBeingDraggedProperty, value);
                // Dragged takes priority over hover: when dragging ends, the item falls back to
                // MouseOverOnDrag if still under the cursor, otherwise NotDragged.
                if (value == true)
                    VisualStateManager.GoToState(this, "Dragged", true);
                else if (IsUnderDragCursor == true)
                    VisualStateManager.GoToState(this, "MouseOverOnDrag", true);
                else
                    VisualStateManager.GoToState(this, "NotDragged", true);
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the list item is currently hovered (while another item is dragged) or not.
        /// </summary>
        [Description("Gets or sets a value that indicates whether the list item is currently hovered (while another item is dragged) or not.")]
        [Category("Behavior")]
        public bool IsUnderDragCursor {
            get {
                return (bool)GetValue(IsUnderDragCursorProperty);
            }
            set {
                SetValue(IsUnderDragCursorProperty, value);
                // The item being dragged keeps its Dragged state; hover changes are stored but not
                // shown until IsBeingDragged is cleared.
                if (IsBeingDragged == true)
                    return;

                if (value == true)
                    VisualStateManager.GoToState(this, "MouseOverOnDrag", true);
                else
                    VisualStateManager.GoToState(this, "NotDragged", true);
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates where the currently dragged item would be inserted on dropping.
        /// </summary>
        [Description("Gets or sets a value that indicates where the currently dragged item would be inserted on dropping.")]
        [Category("Behavior")]
        public ItemDropPositions ItemDropPosition {
            get {
                return (ItemDropPositions)GetValue(ItemDropPositionProperty);
            }
            set {
                SetValue(ItemDropPositionProperty, value);
                // The dragged item never shows a drop marker on itself, so dropping onto its own
                // position shows no Before/After hint.
                if (IsBeingDragged == true)
                    return;

                // None and any other value both map to DropNoWhere, which clears the marker.
                if (value == ItemDropPositions.Before) {
                    VisualStateManager.GoToState(this, "DropBefore", true);
                } else if (value == ItemDropPositions.After) {
                    VisualStateManager.GoToState(this, "DropAfter", true);
                } else {
                    VisualStateManager.GoToState(this, "DropNoWhere", true);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the list item is the only selected item int hte list or not.
        /// </summary>
        [Description("Gets or sets a value that indicates whether the list item is the only selected item int hte list or not.")]
        [Category("Behavior")]
        public bool IsSingleSelectedItem {
            get {
                return (bool)GetValue(IsSingleSelectedItemProperty);
            }
            set {
                SetValue(IsSingleSelectedItemProperty, value);
                // SingleSelected and NotSingleSelected belong to their own state group, so this
                // setter does not disturb the drag or drop states.
                if (value == true)
                    VisualStateManager.GoToState(this, "SingleSelected", true);
                else
                    VisualStateManager.GoToState(this, "NotSingleSelected", true);
            }
        }
        #endregion DependencyProperties

        #region Button clicked event handler
		/// <summary>
		/// Called when the user clicks the Edit button.
		/// </summary>
		/// <param name="sender">The control that triggered the clicked event.</param>
		public delegate void ItemButtonClickedHandler(TrackListViewItem sender);
        #endregion Button clicked event handler

        #region Button clicked events
		/// <summary>
		/// Called when the user clicks the Edit button.
		/// </summary>
		public event ItemButtonClickedHandler OnEditClicked;

		/// <summary>
		/// Called when the user clicks the Delete button.
		/// </summary>
		public event ItemButtonClickedHandler OnDeleteClicked;

		/// <summary>
		/// Called when the user clicks the checked checkbox.
		/// </summary>
		public event ItemButtonClickedHandler OnCheckedClicked;
        #endregion Button clicked events

        #region Fields
        private ButtonBase m_editButton;
        private ButtonBase m_deleteButton;
        /// <summary>
        /// Typed as ButtonBase although the part is a CheckBox; Click is all that is used here.
        /// </summary>
        private ButtonBase m_checkedCheckBox;
        #endregion Fields

        #region Constructor
		/// <summary>
		/// Initlaizes a new instance of the TrackListViewItem class.
		/// </summary>
		static TrackListViewItem()
		{
			// Override the inherited Style property by this one.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TrackListViewItem),
				new FrameworkPropertyMetadata(typeof(TrackListViewItem)));
		}

		/// <summary>
		/// Initlaizes a new instance of the TrackListViewItem class.
		/// </summary>
		public TrackListViewItem()
        {
            // Parts stay null until a template is applied; every use checks for null first.
            m_editButton = null;
            m_deleteButton = null;
            m_checkedCheckBox = null;
		}

		/// <summary>
		/// Destructor for the TrackListViewItem class.
		/// </summary>
		~TrackListViewItem()
        {
            // Remove attached events.
			if (m_editButton != null)
                m_editButton.Click -= m_editButton_MouseButtonUp;

            // Free memory.
            m_editButton = null;


            // Remove attached events.
			if (m_deleteButton != null)
                m_deleteButton.Click -= m_deleteButton_MouseButtonUp;

            // Free memory.
            m_deleteButton = null;


            // Remove attached events.
			if (m_checkedCheckBox != null)
                m_checkedCheckBox.Click -= m_checkedCheckBox_MouseButtonUp;

            // Free memory.
            m_checkedCheckBox = null;
        }
        #endregion Constructor

        #region OnApplyTemplate
        /// <summary>
        /// Builds the control visual tree.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The template can be applied more than once, so each section first detaches the
            // handler from the previous part before looking up the new one; otherwise old parts
            // would keep raising events.
            base.OnApplyTemplate();

            // Without a template there are no parts to look up, and FindName would have nothing to
            // search.
            if (Template == null) {
                return;
            }

            // This local is not read below.
            ItemsControl itemsControl = ItemsControl.ItemsControlFromItemContainer(this);


            #region Checked checkbox
            // Remove attached events.
            if (m_checkedCheckBox != null)
                m_checkedCheckBox.Click -= m_checkedCheckBox_MouseButtonUp;

            m_checkedCheckBox = Template.FindName("PART_CheckBox", this) as CheckBox;

			if (m_checkedCheckBox != null) {
				// Attach the event.
				m_checkedCheckBox.Click += m_checkedCheckBox_MouseButtonUp;

				// Hidden rather than Collapsed keeps the layout space; the binding set just below
				// replaces this value once it resolves.
				m_checkedCheckBox.Visibility = Visibility.Hidden;
				
				// Make the bindings.
				Binding visibilityBinding = new Binding("AllowUnCheckTracks");
				// The flag comes from the nearest TrackListView ancestor, so an item outside a
				// TrackListView finds no source and stays Hidden.
				visibilityBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor);
				visibilityBinding.RelativeSource.AncestorType = typeof(TrackListView);
				// BooleanToVisibilityConverter maps false to Collapsed, so once the binding
				// resolves a disallowed control frees its space, unlike the Hidden value set
				// before it.
				visibilityBinding.Converter = new System.Windows.Controls.BooleanToVisibilityConverter();
				m_checkedCheckBox.SetBinding(CheckBox.VisibilityProperty, visibilityBinding);
			}
            #endregion Checked CheckBox


            #region Edit button
            // Remove attached events.
            if (m_editButton != null)
                m_editButton.Click -= m_editButton_MouseButtonUp;

            m_editButton = Template.FindName("PART_EditButton", this) as ButtonBase;

			if (m_editButton != null) {
				// Attach the event.
				m_editButton.Click += m_editButton_MouseButtonUp;

				m_editButton.Visibility = Visibility.Hidden;
				
				// Make the bindings.
				Binding visibilityBinding = new Binding("AllowEditTracks");
				visibilityBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor);
				visibilityBinding.RelativeSource.AncestorType = typeof(TrackListView);
				visibilityBinding.Converter = new System.Windows.Controls.BooleanToVisibilityConverter();
				m_editButton.SetBinding(ButtonBase.VisibilityProperty, visibilityBinding);
			}
            #endregion Edit button


            #region Delete button
            // Remove attached events.
            if (m_deleteButton != null)
                m_deleteButton.Click -= m_deleteButton_MouseButtonUp;

            m_deleteButton = Template.FindName("PART_DeleteButton", this) as ButtonBase;

			if (m_deleteButton != null) {
				// Attach the event.
				m_deleteButton.Click += m_deleteButton_MouseButtonUp;

				m_deleteButton.Visibility = Visibility.Hidden;
				
				// Make the bindings.
				Binding visibilityBinding = new Binding("AllowDeleteTracks");
				visibilityBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor);
				visibilityBinding.RelativeSource.AncestorType = typeof(TrackListView);
				visibilityBinding.Converter = new System.Windows.Controls.BooleanToVisibilityConverter();
				m_deleteButton.SetBinding(ButtonBase.VisibilityProperty, visibilityBinding);
			}
            #endregion Delete button


            #region Reorder mark
            // The reorder mark gets no Click handler; it only carries a tooltip and visibility,
            // and the drag itself is handled elsewhere.
            var dragMoveButton = Template.FindName("PART_ReorderMark", this) as ButtonBase;

            if (dragMoveButton != null) {


                // Regiser localized property
                dragMoveButton.ToolTip = Lang._("MusicStudio.TrackListViewItem.DragDropReorderTooltip", "Click and drag to reorder tracks.");




                dragMoveButton.Visibility = Visibility.Hidden;

                var visibilityBinding = new Binding("AllowReorder");
                visibilityBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor);
                visibilityBinding.RelativeSource.AncestorType = typeof(TrackListView);
                visibilityBinding.Converter = new System.Windows.Controls.BooleanToVisibilityConverter();

                dragMoveButton.SetBinding(ButtonBase.VisibilityProperty, visibilityBinding);


            }
            #endregion Reorder mark
        }
        #endregion

        #region OnEdit button clicked event handler
		/// <summary>
		/// Called when the user clicks the Edit button.
		/// </summary>
		/// <param name="sender">The object that has received this event.</param>
		/// <param name="e">The event arguments.</param>
		private void m_editButton_MouseButtonUp(object sender, RoutedEventArgs e)
		{
            // Events are raised with the item itself, so handlers can find the track through its
            // DataContext.
            if (OnEditClicked != null)
                OnEditClicked(this);
        }
        #endregion OnEdit button clicked event handler

        #region OnDelete button clicked event handler
		/// <summary>
		/// Called when the user clicks the Delete button.
		/// </summary>
		/// <param name="sender">The object that has received this event.</param>
		/// <param name="e">The event arguments.</param>
		private void m_deleteButton_MouseButtonUp(object sender, RoutedEventArgs e)
		{
            if (OnDeleteClicked != null)
                OnDeleteClicked(this);
        }
        #endregion OnDelete button clicked event handler

        #region OnChecked button clicked event handler
		/// <summary>
		/// Called when the user clicks the Checked checkbox.
		/// </summary>
		/// <param name="sender">The object that has received this event.</param>
		/// <param name="e">The event arguments.</param>
		private void m_checkedCheckBox_MouseButtonUp(object sender, RoutedEventArgs e)
		{
            if (OnCheckedClicked != null)
                OnCheckedClicked(this);
        }
        #endregion OnChecked button clicked eventhandler

        #region OnMouseDoubleClick
		/// <summary>
		/// Called when the user Mouse double clicks on the item.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
		{
			// Invoke base class handler.
			base.OnMouseDoubleClick(e);

			// Regular edit.
			if((e.LeftButton == MouseButtonState.Pressed)&&(OnEditClicked != null))
				OnEditClicked(this);
		}
		#endregion OnMouseDoubleClick
	}
}
