using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;

namespace MusicStudio.Dialogs
{
    /// <summary>
    /// A window that displays the progress of a certain operation
    /// </summary>
    public partial class ProgressWindow : Common.ChromelessWindow
    {
        #region static members
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string),
            typeof(ProgressWindow),
            new FrameworkPropertyMetadata("Please wait...", OnTextChanged));

        public static readonly DependencyProperty IsIndeterminateProperty =
            DependencyProperty.Register("IsIndeterminate", typeof(bool),
            typeof(ProgressWindow),
            new FrameworkPropertyMetadata(false, OnIsIndeterminateChanged));

        public static readonly DependencyProperty HasHoverEffectProperty =
            DependencyProperty.Register("HasHoverEffect", typeof(bool),
            typeof(ProgressWindow),
            new FrameworkPropertyMetadata(true, OnHasHoverEffectChanged));
        #endregion

        /// <summary>
        /// Event is triggered if the abort button is clicked
        /// </summary>
        public event EventHandler AbortClick;

        public ProgressWindow(Window owner)
        {
            this.InitializeComponent();

            base.Init();
            Resizable = false;
            Moveable = false;

            this.Cursor = Cursors.Hand;

            this.Owner = owner;
        }

        /// <summary>
        /// Fade in the window
        /// </summary>
        public void ShowWindow()
        {
            // Opacity starts at 0 before showing, so the window does not flash fully visible
            // before the fade-in.
            this.chromelessWindow.Opacity = 0;
            BeginStoryboard((Storyboard)this.Resources["fadeInWindow"]);
            this.Show();
        }

        /// <summary>
        /// Fade out the window
        /// </summary>
        public void HideWindow()
        {
            // The shared storyboard resource is cloned so the Completed handler is added to this
            // copy only and does not pile up on the resource.
            Storyboard fadeOutStoryboard = ((Storyboard)this.Resources["fadeOutWindow"]).Clone();
            fadeOutStoryboard.Completed += delegate(object s, EventArgs e)
            {
                // The window is closed only after the 0.3 s fade finishes.
                this.Hide();
                this.Close();
            };
            BeginStoryboard(fadeOutStoryboard);
        }

        /// <summary>
        /// Gets or sets the maximum of the progress bar
        /// </summary>
        public double Maximum
        {
            get { return this.progressBar.Maximum; }
            set { this.progressBar.Maximum = value; }
        }

        /// <summary>
        /// Gets or sets the position of the progress bar
        /// </summary>
        public double Progress
        {
            get { return this.progressBar.Value; }
            set { this.progressBar.Value = value; }
        }

        /// <summary>
        /// Gets called every time the dependency property 'Text' value has changed.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        public static void OnTextChanged(DependencyObject d,
                             DependencyPropertyChangedEventArgs e)
        {
            ProgressWindow control = (ProgressWindow)d;
            // Writes the new value back through the property setter, which sets the same value
            // again.
            control.Text = (string)e.NewValue;
        }

        /// <summary>
        /// Gets or sets the text of the progress window
        /// </summary>
        /// <value>
        /// A <see cref="System.Windows.DependencyProperty"/> that represents the text
        /// to show in the progress window.
        /// </value>
        [System.ComponentModel.Description("Gets or sets the text in the progress window.")]
        [System.ComponentModel.Category("Layout")]
        public String Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Gets called every time the dependency property 'IsIndeterminate' value has changed.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        public static void OnIsIndeterminateChanged(DependencyObject d,
                             DependencyPropertyChangedEventArgs e)
        {
            ProgressWindow control = (ProgressWindow)d;
            // The progress bar is updated only in the setter, so this write-back keeps it in step
            // when the property changes through SetValue or binding.
            control.IsIndeterminate = (bool)e.NewValue;
        }

        /// <summary>
        /// Gets or sets whether the progress bar is indeterminate or not
        /// </summary>
        /// <value>
        /// Value is true when the progress bar is indeterminate, false otherwise.
        /// </value>
        [System.ComponentModel.Description("Gets or sets the progress bar indeterminated or not.")]
        [System.ComponentModel.Category("Layout")]
        public bool IsIndeterminate
        {
            get { return (bool)GetValue(IsIndeterminateProperty); }
            set
            {
                SetValue(IsIndeterminateProperty, value);
                // Keeps the progress bar in step on direct assignment; the change callback calls
                // this setter again with the same value.
                this.progressBar.IsIndeterminate = value;
            }
        }
        /// <summary>
        /// Gets called every time the dependency property 'HasHoverEffect' value has changed.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        public static void OnHasHoverEffectChanged(DependencyObject d,
                             DependencyPropertyChangedEventArgs e)
        {
            ProgressWindow control = (ProgressWindow)d;
            control.HasHoverEffect = (bool)e.NewValue;

            // Tooltips are enabled only while the hover effect is on.
            ToolTipService.SetIsEnabled(control, (bool)e.NewValue);
        }

        /// <summary>
        /// Gets or sets whether the window has hover effects (like exploding) 
        /// when the mouse enters or leaves the control
        /// </summary>
        /// <value>
        /// Value is true if the window has hover effect, false otherwise.
        /// </value>
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Description("Enables or disables the hover effect animation of the progress window.")]
        public bool HasHoverEffect
        {
            get { return (bool)GetValue(HasHoverEffectProperty); }
            set { SetValue(HasHoverEffectProperty, value); }
        }


        private void chromelessWindow_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!HasHoverEffect)
                return;

            // Fade-in of the description box is skipped without the hover effect, but the fade-out
            // on leave always runs.
            BeginStoryboard((Storyboard)this.Resources["abortFadeIn"]);
        }

        private void chromelessWindow_MouseLeave(object sender, MouseEventArgs e)
        {
            BeginStoryboard((Storyboard)this.Resources["abortFadeOut"]);
        }

        private void chromelessWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse button press anywhere on the window counts as abort; the window does not
            // close itself.
            if (this.AbortClick != null)
                this.AbortClick(this, EventArgs.Empty);
        }

    }
}
