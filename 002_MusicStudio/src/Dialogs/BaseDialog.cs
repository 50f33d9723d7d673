/*
 * Provides the base for the app's modal popup dialogs. It wires the OK, Cancel and help buttons
 * found in the control template, reports the outcome through Result, and blurs the main window
 * while the dialog is open. A caller uses HandleShowModal, which blurs the background, blocks in
 * ShowDialog and then returns Result. The OK and Cancel handlers first ask any CanClose
 * subscriber, then set DialogResult and Result and call Close. OnClosing holds the real close back
 * until the main window has finished reverting its blur. NotifyPropertyChangedDialog adds change
 * notification so derived dialogs can bind their controls to themselves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Effects;
using Common.Logging.Interfaces;
using Common;
using Common.Logging.Classes;
using MusicStudio.Classes;


namespace MusicStudio.Dialogs
{
    /// <summary>
    /// Template part names that OnApplyTemplate looks up; a template may leave any of them out, and
    /// the matching field then stays null.
    /// </summary>
    [TemplatePart(Name = "PART_ButtonPanel", Type = typeof(StackPanel))]
    [TemplatePart(Name = "PART_OKButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_CancelButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_BottomPanel", Type = typeof(StackPanel))]

    public class BaseDialog : ChromelessWindow
    {
		/// <summary>
		/// Asked before OK or Cancel closes the dialog, with bIsAborted true for Cancel; returning
		/// false keeps the dialog open. With several subscribers only the last handler's return
		/// value counts, as with any multicast delegate.
		/// </summary>
		public delegate bool BaseDialogCanCloseHandler(bool bIsAborted);
		public event BaseDialogCanCloseHandler CanClose;

        /// <summary>
        /// Raised by the help button with the topic given to the constructor.
        /// </summary>
        public delegate void HelpClickHandler(string helpTopic);
        public event HelpClickHandler onHelpClick;

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Set once the blur revert has finished, or when no blur is used, so that the next pass
        /// through OnClosing lets the window close.
        /// </summary>
        protected bool m_bShouldClose = false;

        static BaseDialog()
        {
            // Makes WPF look up the default style keyed by BaseDialog, so the template holding the
            // PART_ buttons is applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseDialog), new FrameworkPropertyMetadata(typeof(BaseDialog)));
        }

        /// <summary>
        /// Filled in by OnApplyTemplate; null until the template is applied, or when the template
        /// lacks the part.
        /// </summary>
        protected Button m_helpButton = null;
        protected Button m_okButton = null;
        protected Button m_cancelButton = null;

        protected StackPanel m_BottomPanel = null;
        protected StackPanel m_buttonPanel = null;
        
        /// <summary>
        /// An empty topic keeps the help button hidden and unwired.
        /// </summary>
        string m_Helptopic = "";

        public BaseDialog(string helpTopic = "")
        {
            m_okButton = null;
            m_cancelButton = null;
            m_helpButton = null;

            m_Helptopic = helpTopic;
            Init();

            Loaded += new RoutedEventHandler(BaseDialog_Loaded);

            // Blurring is on by default, so closing goes through the delayed path in OnClosing
            // unless a derived dialog turns BlurMainWindow off.
            this.Resizable = false;
            this.Moveable = true;
            this.BlurMainWindow = true;

            // The ModalPopupDialog resource style is used only when no style has been assigned
            // yet.
            if (Style == null)
            {
                Style = Application.Current.Resources["MusicStudio.Style.ModalPopupDialog"] as Style;
            }

            log.Info("Created Dialog");
        }

		/// <summary>
		/// Detaches the button click handlers and drops the template references when the dialog is
		/// finalized.
		/// </summary>
		~BaseDialog()
		{
			if (null != m_okButton)
			{
				m_okButton.Click -= new RoutedEventHandler(m_okButton_MouseButtonUp);
			}
			m_okButton = null;
			if (null != m_cancelButton)
			{
				m_cancelButton.Click -= new RoutedEventHandler(m_cancelButton_MouseButtonUp);
			}
			m_cancelButton = null;
            if (null != m_helpButton)
            {
                m_helpButton.Click -= new RoutedEventHandler(HelpButton_Click);
            }
            m_helpButton = null;
            m_BottomPanel = null;
            m_buttonPanel = null;
		}

        /// <summary>
        /// Blurs the MainWindow and shows the dialog.
        /// </summary>
        /// <returns>Result.</returns>
        public bool HandleShowModal()
        {
            // Pairs with RevertBackground in OnClosing; the same flag guards both.
            if (this.BlurMainWindow)
            {
                AppInfo.MainWindow.BlurBackground();
            }

            this.ShowDialog();
            // Result is written only by the OK and Cancel handlers, so a dialog closed any other
            // way returns whatever Result last held, which is false for a new instance.
            return this.Result;
        }

        private void BaseDialog_Loaded(object sender, RoutedEventArgs e)
        {

            // Width and Height are NaN when the dialog sizes itself, and centering is skipped
            // then; it is also skipped when there is no owner.
            if(null != Owner && !Double.IsNaN(this.Width) && !Double.IsNaN(this.Height))
            {
                CenterOnParent(this.Owner);
            }
        }



        public bool Result { get; protected set; }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {                        
            // First pass: cancel the close and start reverting the blur. The callback sets
            // m_bShouldClose and calls Close again, which reaches the else branch and lets the
            // window close. Example: OK calls Close, this pass cancels it, the revert finishes,
            // and the second Close goes through.
            if (this.BlurMainWindow && !m_bShouldClose)
            {
                e.Cancel = true;
        
                // Do not close the dialog till the window revert transition is fully complete.
                AppInfo.MainWindow.RevertBackground(new MainWindow.FinishedTransition(() => {
                    m_bShouldClose = true;
                    Close();
                }));
            }
            else
            {
                m_bShouldClose = true;
                log.Info("Closing Dialog");
            }

            // Runs on both passes; on the first one Cancel is already true.
            base.OnClosing(e);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Without a template there are no parts to find.
            if (this.Template == null)
            {
                return;
            }

            // Removing the old handler before looking the part up again keeps a re-applied
            // template from wiring the click twice.
            if (null != m_okButton)
            {
                m_okButton.Click -= new RoutedEventHandler(m_okButton_MouseButtonUp);
            }
            m_okButton = this.Template.FindName("PART_OKButton", this) as Button;
            if (m_okButton != null)
            {
                m_okButton.Click += new RoutedEventHandler(m_okButton_MouseButtonUp);

                // ShowOkButton drives both visibility, where the converter turns false into
                // Collapsed, and IsEnabled, so a hidden button is also disabled.
                Binding binding = new Binding("ShowOkButton");
                binding.Source = this;
                binding.Converter = new BooleanToVisibilityConverter();
                m_okButton.SetBinding(Button.VisibilityProperty, binding);

                Binding binding2 = new Binding("ShowOkButton");
                binding2.Source = this;
                m_okButton.SetBinding(Button.IsEnabledProperty, binding2);
            }


            if (null != m_cancelButton)
            {
                m_cancelButton.Click -= new RoutedEventHandler(m_cancelButton_MouseButtonUp);
            }
            m_cancelButton = this.Template.FindName("PART_CancelButton", this) as Button;
            if (m_cancelButton != null)
            {
                m_cancelButton.Click += new RoutedEventHandler(m_cancelButton_MouseButtonUp);

                // Same pairing as for the OK button, driven by ShowAbortButton.
                Binding binding = new Binding("ShowAbortButton");
                binding.Source = this;
                binding.Converter = new BooleanToVisibilityConverter();
                m_cancelButton.SetBinding(Button.VisibilityProperty, binding);

                Binding binding2 = new Binding("ShowAbortButton");
                binding2.Source = this;
                m_cancelButton.SetBinding(Button.IsEnabledProperty, binding2);
            }

            this.m_BottomPanel = this.Template.FindName("PART_BottomPanel", this) as StackPanel;

            this.m_buttonPanel = this.Template.FindName("PART_ButtonPanel", this) as StackPanel;

            if (null != m_helpButton)
            {
                m_helpButton.Click -= new RoutedEventHandler(HelpButton_Click);
            }
            // The help button is made visible and wired only when a help topic was given;
            // otherwise its visibility stays as the template sets it.
            m_helpButton = this.Template.FindName("HelpButton", this) as Button;
            if (null != m_helpButton && m_Helptopic.Length > 0)
            {
                m_helpButton.Visibility = System.Windows.Visibility.Visible;
                m_helpButton.Click += new RoutedEventHandler(HelpButton_Click);
            }
        }

        /// <summary>
        /// If a CanClose subscriber returns false, nothing is set and the dialog stays open.
        /// </summary>
        protected virtual void m_okButton_MouseButtonUp(object sender, RoutedEventArgs e)
        {
            if (this.CanClose != null)
            {
                if (!this.CanClose(false))
                {
                    return;
                }
            }

            // DialogResult is what ShowDialog reports; Result keeps the outcome readable through
            // HandleShowModal and derived properties.
            this.DialogResult = true;
            this.Result = true;
            this.Close();
        }

        protected virtual void m_cancelButton_MouseButtonUp(object sender, RoutedEventArgs e)
        {
            if (this.CanClose != null)
            {
                if (!this.CanClose(true))
                {
                    return;
                }
            }

            // Mirrors OK with false, and passes true to CanClose so handlers can skip saving.
            this.DialogResult = false;
            this.Result = false;
            this.Close();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            this.onHelpClick(m_Helptopic);
        }

        protected bool BlurMainWindow { get; set; }
        
        /// <summary>
        /// Does nothing until the template has supplied the OK button, so call it from Loaded or
        /// later.
        /// </summary>
        protected void setOkButtonAsDefault(bool bIsDefault)
        {
            if (null == m_okButton)
                return;
            m_okButton.IsDefault = bIsDefault;
        }


        #region Dependency Properties

        /// <summary>
        /// Both button properties default to true, so each button is shown unless a dialog turns it
        /// off.
        /// </summary>
        public static readonly DependencyProperty ShowOkButtonProperty = DependencyProperty.Register("ShowOkButton",
                                                                                                      typeof(bool),
                                                                                                      typeof(BaseDialog),
                                                                                                      new UIPropertyMetadata(true));

        public bool ShowOkButton
        {
            get { return (bool)GetValue(ShowOkButtonProperty); }
            set { SetValue(ShowOkButtonProperty, value); }
        }



        public static readonly DependencyProperty ShowAbortButtonProperty = DependencyProperty.Register("ShowAbortButton", 
                                                                                                      typeof(bool), 
                                                                                                      typeof(BaseDialog),
                                                                                                      new UIPropertyMetadata(true));

        public bool ShowAbortButton
        {
            get { return (bool)GetValue(ShowAbortButtonProperty); }
            set { SetValue(ShowAbortButtonProperty, value); }
        }



        public static readonly DependencyProperty BottomContentProperty =
            DependencyProperty.Register("BottomContent",
                                        typeof(object),
                                        typeof(BaseDialog),
                                        new PropertyMetadata(null));

        [Category("Layout")]
        [Description("Gets or sets the content to be displayed at the bottom left of the dialog.")]
        public object BottomContent
        {
            get { return GetValue(BottomContentProperty); }
            set { SetValue(BottomContentProperty, value); }
        }

        #endregion
    }
    public class NotifyPropertyChangedDialog : BaseDialog, System.ComponentModel.INotifyPropertyChanged
    {

        /// <summary>
        /// Holds one PropertyChangedEventArgs per property name, reused on every later notification
        /// of that name.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, System.ComponentModel.PropertyChangedEventArgs> _propertyChangedArgsCache =
            new System.Collections.Generic.Dictionary<string, System.ComponentModel.PropertyChangedEventArgs>();


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Passes an empty help topic, so the help button is neither made visible nor wired.
        /// </summary>
        public NotifyPropertyChangedDialog() : base("") { }

        protected void firePropertyChanged(string name)
        {
            // Nothing is raised or cached while there are no subscribers.
            if (null == PropertyChanged || null == _propertyChangedArgsCache ) return;

            if (!_propertyChangedArgsCache.ContainsKey(name))
            {
                _propertyChangedArgsCache[name] = new System.ComponentModel.PropertyChangedEventArgs(name);
            }

            PropertyChanged(this, _propertyChangedArgsCache[name]);
        }
    }
}
