/*
 * Provides a playback seek slider whose two-way bound SeekerPosition follows the slider's Value,
 * and which reports a user seek as one bubbling SeekerPositionChanged event. Outside changes to
 * SeekerPosition go through UpdateSliderValueIfNotDragging, which moves the slider only when no
 * drag is active and raises a flag so OnValueChanged does not echo them back. A press on the
 * track, or a thumb drag, is reported once, in OnThumbDragCompleted, with the value from before
 * the drag. A time preview adorner is created on the first mouse move, follows the pointer and is
 * removed when the mouse leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.ComponentModel;

namespace MusicStudio.Controls
{
    public class PlayerSeeker : Slider
    {
        #region SeekerPosition
        // dependency property and routed event are by default fully implemented, this means one can set these values
        // in xaml code directly, example:
        // <Controls:PlayerSeeker x:Name="SeekerCtrl" SeekerPosition="{Binding Path=Position}" SeekerPositionChanged="SeekerCtrl_SeekerPositionChanged" />
        public static readonly RoutedEvent SeekerPositionChangedEvent = EventManager.RegisterRoutedEvent("SeekerPositionChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(PlayerSeeker));
        /// <summary>
        /// Routed event accessors, so handlers can be attached in XAML or from ancestors the event
        /// bubbles through.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> SeekerPositionChanged { add { AddHandler(SeekerPositionChangedEvent, value); } remove { RemoveHandler(SeekerPositionChangedEvent, value); } }
        protected void RaiseSeekerPositionChangedEvent(double oldValue, double newValue)
        {
            // Old and new values travel in the args, so a listener can tell where a seek started
            // and where it ended.
            RoutedPropertyChangedEventArgs<double> args = new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, PlayerSeeker.SeekerPositionChangedEvent);
            RaiseEvent(args);
        }
        /// <summary>
        /// Two-way binding by default lets a bound playback position both drive the thumb and
        /// receive the user's seek.
        /// </summary>
        public static readonly DependencyProperty SeekerPositionProperty =
            DependencyProperty.Register("SeekerPosition", typeof(double), typeof(PlayerSeeker),
                new FrameworkPropertyMetadata(
                    0d,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    new PropertyChangedCallback(OnSeekerPositionChanged)));

        public static void OnSeekerPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlayerSeeker ctrl = (PlayerSeeker)d;
            // An outside position update never moves the thumb while the user is dragging it.
            ctrl.UpdateSliderValueIfNotDragging((double)e.NewValue);
        }

        public double SeekerPosition
        {
            get
            {
                return (double)GetValue(SeekerPositionProperty);
            }
            set
            {
                SetValue(SeekerPositionProperty, value);
            }
        }
        #endregion

        #region TimePreviewContentTemplate
        public static readonly DependencyProperty TimePreviewContentTemplateProperty =
            DependencyProperty.Register(
                "TimePreviewContentTemplate",
                typeof(DataTemplate),
                typeof(PlayerSeeker),
                new PropertyMetadata(DefaultTimePreviewContentTemplate, new PropertyChangedCallback(OnTimePreviewContentTemplateChanged)));

        [Category("Appearance")]
        [Description("Gets or sets the DataTemplate for the time preview adorner popup.")]
        public DataTemplate TimePreviewContentTemplate
        {
            get { return (DataTemplate)GetValue(TimePreviewContentTemplateProperty); }
            set { SetValue(TimePreviewContentTemplateProperty, value); }
        }

        public static void OnTimePreviewContentTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlayerSeeker ctrl = (PlayerSeeker)d;
            // The template is applied to the adorner later through the dispatcher rather than
            // inside the property callback.
            ctrl.Dispatcher.BeginInvoke((Action<PlayerSeeker>)((_ctrl) =>
            {
                ctrl.UpdateTimePreviewContentTemplate();
            }), ctrl);
        }

        /// <summary>
        /// Builds a new template on every get: a vertical StackPanel holding one centred TextBlock
        /// with a small side margin.
        /// </summary>
        public static DataTemplate DefaultTimePreviewContentTemplate
        {
            get
            {
                DataTemplate _defaultTimePreviewContentTemplate = new DataTemplate();
                FrameworkElementFactory root = new FrameworkElementFactory(typeof(StackPanel));
                root.SetValue(StackPanel.OrientationProperty, Orientation.Vertical);

                FrameworkElementFactory timeTextBlock = new FrameworkElementFactory(typeof(TextBlock));

                timeTextBlock.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Center);
                timeTextBlock.SetValue(TextBlock.MarginProperty, new Thickness(1, 0, 1, 0));
                // A Binding with no path shows the template's data item itself as text.
                timeTextBlock.SetBinding(TextBlock.TextProperty, new Binding());

                root.AppendChild(timeTextBlock);

                _defaultTimePreviewContentTemplate.VisualTree = root;

                return _defaultTimePreviewContentTemplate;

            }
        }
        #endregion

        #region Member
        private bool m_bIsDragging;
        private bool m_bSeekerPositionIsChanging;
        /// <summary>
        /// Holds the Value from before the current drag; -1 marks that no drag is active.
        /// </summary>
        double m_fDragStartedValue = -1;

        /**
         * The offset of mouse position to thumb center.
         */
        private double m_fDragOffsetValue;
        /**
         * Template part for track.
         */
        private Track m_track;
        /**
         * time label adorner for dragging the thumb or moving the mouse over the track.
         */
        private ContentAdorner m_timePreviewAdorner;
        #endregion


        #region Constructors
        /**
        * Default Constructor.
        */
        public PlayerSeeker()
        {
            // Lets a click on the track move the thumb straight to the pointer, which
            // OnValueChanged then treats as the start of a drag.
            this.IsMoveToPointEnabled = true;
            // on construction of code only this control does not have its default style - so it is manually set here
            if (this.Style == null)
            {
                // Falls back to an application resource looked up by key when no style was
                // assigned.
                this.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["MusicStudio.SliderStyle"];
            }
        }
        #endregion

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            // The flag may already be set by OnValueChanged after a press on the track; in that
            // case the earlier start value is kept.
            if (!m_bIsDragging)
            {
                m_bIsDragging = true;
                m_fDragStartedValue = Value;
            }

            base.OnThumbDragStarted(e);
        }

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            double oldValue = m_fDragStartedValue;
            double newValue = Value;
            // SeekerPosition is written while m_bIsDragging is still true, so its change callback
            // does not write Value back into the slider.
            SeekerPosition = newValue;
            m_fDragStartedValue = -1.0d;
            RaiseSeekerPositionChangedEvent(oldValue, newValue);

            // The flag is cleared only after the event is raised, so the handlers triggered above
            // still see a drag in progress.
            m_bIsDragging = false;
            base.OnThumbDragCompleted(e);
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            // A user value change with the left button down inside the bounds is taken as the start
            // of a drag and is not reported. The check is strict at zero, so a press on the left or
            // top edge counts as outside.
            if (!m_bIsDragging)
            {
                Boolean isLeftMouseButtonDown = Mouse.LeftButton == MouseButtonState.Pressed;
                Boolean isDragStarted = true;
                if (isLeftMouseButtonDown)
                {
                    Point absMousePos = Mouse.GetPosition(this);
                    isDragStarted = absMousePos.X > 0 && absMousePos.Y > 0 && absMousePos.X <= ActualWidth && absMousePos.Y <= ActualHeight;
                }

                // Values set by UpdateSliderValueIfNotDragging are excluded from both branches, so
                // a bound position update is not reported as a user seek.
                if (isLeftMouseButtonDown && isDragStarted && !m_bSeekerPositionIsChanging)
                {
                    m_bIsDragging = true;
                    m_fDragStartedValue = oldValue;
                }
                else if(!m_bSeekerPositionIsChanging)
                {
                    // Programmatic or keyboard changes, and presses outside the bounds, are passed
                    // on and reported at once.
                    SetValue(SeekerPositionProperty, newValue);
                    RaiseSeekerPositionChangedEvent(oldValue, newValue);
                }
            }
        }

        protected void UpdateSliderValueIfNotDragging(double fNewValue)
        {
                if (!m_bIsDragging)
                {
                    // The flag tells OnValueChanged that this Value change comes from
                    // SeekerPosition and must not be sent back.
                    m_bSeekerPositionIsChanging = true;
                    Value = fNewValue;
                    m_bSeekerPositionIsChanging = false;
                }
        }

        protected void UpdateTimePreviewContentTemplate()
        {
            if (m_timePreviewAdorner == null)
            {
                // The adorner does not exist before the first mouse move; it is then created with
                // the current template, so nothing is lost here.
                return;
            }

            m_timePreviewAdorner.setContentTemplate(TimePreviewContentTemplate);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The handler is removed from the old thumb before the template part is looked up
            // again, so re-templating leaves no duplicate handlers.
            if (m_track != null && m_track.Thumb != null)
            {
                m_track.Thumb.MouseEnter -= Thumb_MouseEnter;
            }
            m_track = Template.FindName("PART_Track", this) as Track;
            if (m_track != null && m_track.Thumb != null)
            {
                m_track.Thumb.MouseEnter += Thumb_MouseEnter;
            }
        }

        private void Thumb_MouseEnter(object sender, MouseEventArgs e)
        {
            // After a press on the track moves the thumb under a still-pressed pointer, a
            // synthesised left-button-down on the thumb lets it start a drag without a second
            // click.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                MouseButtonEventArgs downEvent = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left);
                downEvent.RoutedEvent = Control.MouseLeftButtonDownEvent;
                (sender as Thumb).RaiseEvent(downEvent);
            }
        }

        protected override void OnPreviewMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
        
            // The adorner is created lazily because the adorner layer is found only once the
            // control sits in the visual tree.
            if (m_timePreviewAdorner == null)
            {
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
                if (adornerLayer != null)
                {
                    m_timePreviewAdorner = new ContentAdorner(this, TimePreviewContentTemplate);
                    adornerLayer.Add(m_timePreviewAdorner);
                }
                else
                {
                    // Without an adorner layer there is nowhere to show the preview, so the rest
                    // is skipped.
                    m_timePreviewAdorner = null;
                    return;
                }
            }

            Point mousePos = new Point(0, 0);
            double minTimePreviewPosition = 0, 
                maxTimePreviewPosition = ActualWidth,
                previewTime = Value;
            if (m_track == null)
            {
                // Without a track part the preview is hidden, and its content falls back to the
                // current Value.
                m_timePreviewAdorner.Visibility = Visibility.Collapsed;
            }
            else
            {
                m_timePreviewAdorner.Visibility = Visibility.Visible;
                // The preview is kept half a thumb width from each end. Example: a thumb 10 wide
                // on a track 200 wide limits x to 5 to 195.
                minTimePreviewPosition = m_track.Thumb.ActualWidth / 2;
                maxTimePreviewPosition = m_track.ActualWidth - minTimePreviewPosition;

                // While dragging, the preview shows Value, because the thumb already follows the
                // pointer; otherwise it shows the value under the pointer.
                if (!m_bIsDragging)
                {
                    mousePos = e.MouseDevice.GetPosition(m_track);
                    previewTime = m_track.ValueFromPoint(mousePos) - m_fDragOffsetValue;
                }
            }
            // Clamped to Minimum and Maximum, since a pointer beyond the track ends can map
            // outside that range.
            m_timePreviewAdorner.Content = Math.Max(Minimum, Math.Min(Maximum, previewTime));
            mousePos = e.GetPosition(this);
            if (mousePos.X < minTimePreviewPosition)
            {
                mousePos.X = minTimePreviewPosition;
            }
            else if (mousePos.X > maxTimePreviewPosition)
            {
                mousePos.X = maxTimePreviewPosition;
            }
            // Only the horizontal position follows the pointer; the vertical offset is always 0.
            mousePos.Y = 0;
            m_timePreviewAdorner.PlacementOffset = mousePos;
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
        
            if (m_timePreviewAdorner != null)
            {
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
                if (adornerLayer != null)
                {
                    // Dropping the adorner means the next mouse move creates a fresh one with the
                    // current template.
                    adornerLayer.Remove(m_timePreviewAdorner);
                    m_timePreviewAdorner = null;
                }
            }
        }
    }
}
