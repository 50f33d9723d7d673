/*
 * Presents a list of DriveSpeed values as a slider and draws a text label for each position on a
 * canvas below it. Setting Speeds gives the inner slider one step per entry and queues a rebuild
 * of all labels on the dispatcher. The same queued rebuild follows size changes, TickLabelTemplate
 * changes and edits to an observable Speeds collection. Label positions depend on the control's
 * ActualWidth, so rebuilds are queued rather than run inline, letting the current property or size
 * change finish first. SelectedIndex only dims or highlights the existing labels and never
 * rebuilds them.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace MusicStudio.Controls
{
    /// <summary>
    /// A slider-like control for selecting from a list of drive speeds
    /// </summary>
    public partial class DriveSpeedSlider : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public DriveSpeedSlider()
        {
            this.InitializeComponent();
            // The slider starts with a single position. Speeds is still null here, so the
            // UpdateTickLabels call below only empties the label canvas.
            this.slider.Maximum = 0;

            this.UpdateTickLabels();
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Label positions depend on ActualWidth, so the rebuild is posted to the dispatcher
            // and runs after this size change has been handled instead of during it.
            this.Dispatcher.BeginInvoke(new Action(() => this.UpdateTickLabels()));
        }


        /// <summary>
        /// Identifies the DriveSpeedSlider.TickLabelTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty TickLabelTemplateProperty =
            DependencyProperty.Register("TickLabelTemplate", typeof(DataTemplate), typeof(DriveSpeedSlider),
                new PropertyMetadata(
                    DefaultTickLabelTemplate,
                    new PropertyChangedCallback(OnTickLabelTemplateChanged)));


        /// <summary>
        /// Gets or sets the DataTemplate for a tick label.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets the DataTemplate for a tick label.")]
        public DataTemplate TickLabelTemplate
        {
            get { return (DataTemplate)GetValue(TickLabelTemplateProperty); }
            set { SetValue(TickLabelTemplateProperty, value); }
        }

        /// <summary>
        /// TickLabelTemplateProperty property changed handler.
        /// </summary>
        /// <param name="d">DriveSpeedSlider that changed its TickLabelTemplate.</param>
        /// <param name="e">Event arguments.</param>
        public static void OnTickLabelTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DriveSpeedSlider _ctrl = (DriveSpeedSlider)d;
            // The control is passed as the delegate argument and the rebuild is queued, so every
            // existing label is recreated with the new template when the dispatcher runs it.
            _ctrl.Dispatcher.BeginInvoke(new Action<DriveSpeedSlider>((_ctrl2) => _ctrl2.UpdateTickLabels()), _ctrl);
        }

        /// <summary>
        /// Gets a DataTemplate for a tick label.
        /// </summary>
        public static DataTemplate DefaultTickLabelTemplate
        {
            get
            {
                // A new template is built on each read; the property metadata took one such
                // instance as its default at registration. The visual tree is a vertical
                // StackPanel holding one centered TextBlock with a one-pixel margin on each side.
                DataTemplate template = new DataTemplate();

                FrameworkElementFactory spFactory = new FrameworkElementFactory(typeof(StackPanel));
                spFactory.SetValue(StackPanel.OrientationProperty, System.Windows.Controls.Orientation.Vertical);

                FrameworkElementFactory labelFactory = new FrameworkElementFactory(typeof(TextBlock));
                labelFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Center);
                labelFactory.SetValue(TextBlock.MarginProperty, new Thickness(1, 0, 1, 0));
                // A Binding with no path binds Text to the whole data context, which for a
                // ContentPresenter is its Content: the label string passed to CreateTick.
                labelFactory.SetBinding(TextBlock.TextProperty, new Binding());

                spFactory.AppendChild(labelFactory);
                
                template.VisualTree = spFactory;

                return template;
            }
        }


        /// <summary>
        /// Identifies the DriveSpeedSlider.Speeds dependency property.
        /// </summary>
        public static readonly DependencyProperty SpeedsProperty =
            DependencyProperty.Register("Speeds", typeof(IEnumerable<MusicStudio.Classes.DriveSpeed>), typeof(DriveSpeedSlider),
                new PropertyMetadata(
                    null,
                    new PropertyChangedCallback(OnSpeedsChanged)));


        /// <summary>
        /// Gets or sets the list of available drive speeds.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets the list of available drive speeds.")]
        public System.Collections.ObjectModel.ObservableCollection<MusicStudio.Classes.DriveSpeed> Speeds
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<MusicStudio.Classes.DriveSpeed>)GetValue(SpeedsProperty); }
            set { SetValue(SpeedsProperty, value); }
        }

        /// <summary>
        /// SpeedsProperty property changed handler.
        /// </summary>
        /// <param name="d">DriveSpeedSlider that changed its Speeds.</param>
        /// <param name="e">Event arguments.</param>
        public static void OnSpeedsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DriveSpeedSlider _ctrl = (DriveSpeedSlider)d;
            // Only ObservableCollection values are watched for edits. The handler is moved from
            // the old collection to the new one, so a replaced list no longer triggers rebuilds.
            System.Collections.ObjectModel.ObservableCollection<MusicStudio.Classes.DriveSpeed> oldSpeeds = e.OldValue as System.Collections.ObjectModel.ObservableCollection<MusicStudio.Classes.DriveSpeed>;
            if (oldSpeeds != null)
            {
                oldSpeeds.CollectionChanged -= _ctrl.SpeedsCollection_CollectionChanged;
            }

            System.Collections.ObjectModel.ObservableCollection<MusicStudio.Classes.DriveSpeed> newSpeeds = e.NewValue as System.Collections.ObjectModel.ObservableCollection<MusicStudio.Classes.DriveSpeed>;
            if (newSpeeds != null)
            {
                newSpeeds.CollectionChanged += _ctrl.SpeedsCollection_CollectionChanged;
                // The rebuild is queued in the same branch as the subscription, so it runs only
                // when the new value is an ObservableCollection.
                _ctrl.Dispatcher.BeginInvoke(new Action<DriveSpeedSlider>((_ctrl2) => _ctrl2.UpdateTickLabels()), _ctrl);
            }
        }

       

        private void SpeedsCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every add, remove, move or reset queues its own rebuild. A burst of edits therefore
            // causes several rebuilds, each reading the collection as it stands when it runs.
            this.Dispatcher.BeginInvoke(new Action(() => this.UpdateTickLabels()));
        }


        /// <summary>
        /// Identifies the DriveSpeedSlider.SelectedIndex dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(DriveSpeedSlider),
                new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedIndexChanged));


        /// <summary>
        /// Gets or sets the index of the selected DriveSpeed.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets the index of the selected DriveSpeed.")]
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }


        /// <summary>
        /// SelectedIndexProperty property changed handler.
        /// </summary>
        /// <param name="d">DriveSpeedSlider that changed its SelectedIndex.</param>
        /// <param name="e">Event arguments.</param>
        public static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DriveSpeedSlider ctrl = (DriveSpeedSlider)d;
            // The default is -1, meaning nothing is selected. The property binds two-way by
            // default, so a plain binding also writes changes back to its source.
            int oldIndex = (int)e.OldValue;
            int newIndex = (int)e.NewValue;

            // Only label opacity changes here. An old value of -1, or an index beyond the label
            // count, is ignored by UpdateSelectedTick.
            ctrl.UpdateSelectedTick(oldIndex, newIndex);
        }



        /// <summary>
        /// Identifies the DriveSpeedSlider.SliderStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty SliderStyleProperty =
            DependencyProperty.Register("SliderStyle", typeof(Style), typeof(DriveSpeedSlider),
                new FrameworkPropertyMetadata(FrameworkElement.DefaultStyleKeyProperty.DefaultMetadata.DefaultValue,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));


        /// <summary>
        /// Gets or sets the style of the slider inside the DriveSpeedSlider.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets the style of the slider inside the DriveSpeedSlider.")]
        public Style SliderStyle
        {
            // No method in this class reads SliderStyle or TickLabelCanvasStyle. Both default to
            // the default value from FrameworkElement.DefaultStyleKeyProperty's metadata and bind
            // two-way by default.
            get { return (Style)GetValue(SliderStyleProperty); }
            set { SetValue(SliderStyleProperty, value); }
        }

        /// <summary>
        /// Identifies the DriveSpeedSlider.TickLabelCanvasStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty TickLabelCanvasStyleProperty =
            DependencyProperty.Register("TickLabelCanvasStyle", typeof(Style), typeof(DriveSpeedSlider),
                new FrameworkPropertyMetadata(FrameworkElement.DefaultStyleKeyProperty.DefaultMetadata.DefaultValue,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));


        /// <summary>
        /// Gets or sets the style of the canvas with the tick labels.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets the style of the canvas with the tick labels.")]
        public Style TickLabelCanvasStyle
        {
            get { return (Style)GetValue(TickLabelCanvasStyleProperty); }
            set { SetValue(TickLabelCanvasStyleProperty, value); }
        }

        private void UpdateTickLabels()
        {
            // The speeds are copied into a List so they can be counted and indexed, whatever
            // IEnumerable was supplied.
            IEnumerable<MusicStudio.Classes.DriveSpeed> speedsValue = this.GetValue(SpeedsProperty) as IEnumerable<MusicStudio.Classes.DriveSpeed>;
            List<MusicStudio.Classes.DriveSpeed> speeds = speedsValue == null ? null : new List<MusicStudio.Classes.DriveSpeed>(speedsValue);
            // Slider positions run from 0 to Count - 1, one per speed. A null or empty list leaves
            // a single position, 0.
            if (speeds == null || speeds.Count < 1)
            {
                this.slider.Maximum = 0;
            }
            else
            {
                this.slider.Maximum = speeds.Count - 1;
            }

            // All labels are discarded and recreated on every rebuild, so canvas children are
            // added in speed order.
            this.bottomTicksCanvas.Children.Clear();
            int max = (int)this.slider.Maximum;
            // With zero or one speed, max is 0 and no labels are drawn, which also avoids dividing
            // by zero below.
            if (max > 0)
            {
                // Pixel distance between neighbouring tick positions across the full control
                // width.
                double canvasTickStep = this.ActualWidth / (double)max;
                // The middle index. Integer division happens first, so max 5 gives 2.0, not 2.5.
                double medStep = (double)(max / 2);
                for (int i = 0; i <= max; i++)
                {
                    MusicStudio.Classes.DriveSpeed speed = speeds[i];
                    // A null entry gets no label and adds no canvas child.
                    if (speed == null)
                    {
                        continue;
                    }

                    double left = ((double)i * canvasTickStep);

                    ContentPresenter canvasTick = CreateTick(speed.ToString());

                    // The selected label is fully opaque and the rest are half transparent,
                    // matching the values UpdateSelectedTick uses later.
                    canvasTick.SetValue(OpacityProperty, this.SelectedIndex == i ? 1.0 : 0.5);
                    canvasTick.SetValue(Canvas.TopProperty, 0.0);
                    // Measuring and arranging before the label enters the canvas gives it an
                    // ActualWidth, which the placement below depends on.
                    canvasTick.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    canvasTick.Arrange(new Rect(0, 0, canvasTick.DesiredSize.Width, canvasTick.DesiredSize.Height));

                    // The first label is aligned with the control's left edge instead of being
                    // centered on its tick.
                    if (i == 0)
                    {
                        canvasTick.SetValue(Canvas.LeftProperty, 0.0);
                    }
                    else if ((left + canvasTick.ActualWidth) <= this.ActualWidth)
                    {
                        // The label is centered on its tick, then moved one pixel per step toward
                        // the middle index. Example: 5 speeds at 400 px give max 4, step 100 and
                        // middle 2. A 30 px label at i 1 lands at 100 - 15 + 1 = 86; at i 3 it
                        // lands at 300 - 15 - 1 = 284.
                        double labelLeft = left - canvasTick.ActualWidth / 2.0;
                        if (i < medStep) labelLeft += (medStep - i);
                        else if (i > medStep) labelLeft -= (i - medStep);
                        canvasTick.SetValue(Canvas.LeftProperty, labelLeft);
                    }
                    else
                    {
                        // A label that would run past the right edge, such as the last one whose
                        // left equals ActualWidth, is placed flush with the edge: 400 - 30 = 370
                        // in the example above.
                        canvasTick.SetValue(Canvas.LeftProperty, this.ActualWidth - canvasTick.ActualWidth);
                    }

                    this.bottomTicksCanvas.Children.Add(canvasTick);
                }
            }
        }

        private void UpdateSelectedTick(int oldIndex, int newIndex)
        {
            // Returns when the canvas does not exist yet or holds no labels, since there is
            // nothing to restyle.
            if (this.bottomTicksCanvas == null || this.bottomTicksCanvas.Children.Count < 1)
            {
                return;
            }

            // Old and new indices are used directly as positions in the canvas child list. Values
            // of -1 or beyond the child count are skipped.
            int maxIndex = this.bottomTicksCanvas.Children.Count;

            if (oldIndex >= 0 && oldIndex < maxIndex)
            {
                this.bottomTicksCanvas.Children[oldIndex].Opacity = 0.5;
            }

            if (newIndex >= 0 && newIndex < maxIndex)
            {
                this.bottomTicksCanvas.Children[newIndex].Opacity = 1.0;
            }
        }

        private ContentPresenter CreateTick(string text)
        {
            // A null TickLabelTemplate falls back to a freshly built default template.
            DataTemplate dt = this.TickLabelTemplate;
            if (dt == null)
            {
                dt = DriveSpeedSlider.DefaultTickLabelTemplate;
            }

            // The text becomes the presenter's Content, and so the data context that the
            // template's bindings read.
            return new ContentPresenter()
            {
                Content = text,
                ContentTemplate = dt
            };
        }
    }
}
