/*
 * Shows the project's complete duration as a localized label, using the same visibility-driven
 * subscription as EstimatedSizeControl. It listens to the project's PropertyChanged only while
 * visible and refreshes from IMusicTracks.CompleteDuration when shown. The text comes from a
 * localized pattern and a SecondsToTimeConverter reused for every update, and the label is written
 * through the dispatcher.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MusicStudio
{
    /// <summary>
    /// Interaction logic for LengthControl.xaml
    /// </summary>
    public partial class LengthControl : Controls.VisibilityDependentUserControl
    {
        /// <summary>
        /// Created once in the constructor and reused for every update.
        /// </summary>
        MusicStudio.Classes.Converters.SecondsToTimeConverter converter;

        private PropertyChangedEventHandler m_propertyChangedCallback;
        private System.ComponentModel.INotifyPropertyChanged m_notifyProject;

        public LengthControl()
        {
            this.InitializeComponent();

            this.converter = new Classes.Converters.SecondsToTimeConverter();

            // Captured once at construction. Without INotifyPropertyChanged on the project, the
            // label keeps the initial zero duration.
            this.m_notifyProject = AppInfo.Project as System.ComponentModel.INotifyPropertyChanged;

            this.updateDuration(0);
        }

        ~LengthControl()
        {
            if (this.m_notifyProject != null && this.m_propertyChangedCallback != null)
            {
                this.m_notifyProject.PropertyChanged -= this.m_propertyChangedCallback;
            }
            this.m_propertyChangedCallback = null;
            this.m_notifyProject = null;

            this.converter = null;
        }

        protected override void OnVisibilityChanged(bool oldValue, bool newValue)
        {
            base.OnVisibilityChanged(oldValue, newValue);

            if (this.m_notifyProject == null)
            {
                return;
            }

            // Dropping any old handler first keeps a single subscription across repeated
            // visibility changes, and none while hidden.
            if (this.m_propertyChangedCallback != null)
            {
                this.m_notifyProject.PropertyChanged -= this.m_propertyChangedCallback;
            }
            this.m_propertyChangedCallback = null;

            if (newValue)
            {
                this.m_propertyChangedCallback = new PropertyChangedEventHandler(this.LengthControl_PropertyChanged);
                this.m_notifyProject.PropertyChanged += this.m_propertyChangedCallback;

                MusicStudio.Interfaces.IMusicTracks tracks = this.m_notifyProject as MusicStudio.Interfaces.IMusicTracks;
                if (tracks != null)
                {
                    this.updateDuration(tracks.CompleteDuration);
                }
            }
        }

        private void updateDuration(int duration)
        {
            string strLengthIndicator = "Duration: %DURATION%";

            if (!AppInfo.IsDesignMode)
            {
                strLengthIndicator = Ash_Lang2.Interop.Lang._(
                    "MusicStudio.Controls.SizeControl.CompleteDuration",
                    "Duration: %DURATION%"
                );
            }

            // Dispatcher.Invoke runs the label update synchronously on the control's dispatcher
            // thread, so the caller waits until the label is set.
            this.Dispatcher.Invoke(new Action<string>((_text) =>
                {
                    // The duration is cast to double and formatted by the converter, with the
                    // pattern string as its parameter; the result replaces %DURATION%.
                    this.labelDuration.Content = _text.Replace("%DURATION%",
                    (string)converter.Convert((double)duration, typeof(String), "[d\\.][h\\:]mm\\:ss", null));
                }), strLengthIndicator);
        }

        void LengthControl_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only CompleteDuration notifications update the label; other project properties are
            // ignored.
            if (e.PropertyName == "CompleteDuration")
            {
                this.updateDuration((sender as MusicStudio.Interfaces.IMusicTracks).CompleteDuration);
            }
        }
    }
}
