/*
 * Shows the project's estimated size as a localized label and listens to the project only while
 * the control is visible. On each visibility change the previous PropertyChanged subscription is
 * dropped. On becoming visible a new one is added and the label is refreshed from
 * IMusicTracks.EstimatedSize, after which EstimatedFileSize notifications keep it current.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MusicStudio
{
    /// <summary>
    /// Interaction logic for EstimatedSizeControl.xaml
    /// </summary>
    public partial class EstimatedSizeControl : Controls.VisibilityDependentUserControl
    {
        /// <summary>
        /// The handler is kept so the exact delegate that was added can be removed later.
        /// </summary>
        private PropertyChangedEventHandler m_propertyChangedCallback;
        private System.ComponentModel.INotifyPropertyChanged m_notifyProject;

        public EstimatedSizeControl()
        {
            this.InitializeComponent();

            // Captured once. If AppInfo.Project does not implement INotifyPropertyChanged, the
            // label stays at the initial zero size.
            this.m_notifyProject = AppInfo.Project as System.ComponentModel.INotifyPropertyChanged;
            this.updateSize(0);
        }

        ~EstimatedSizeControl()
        {
            // The finalizer removes the subscription if one is still held.
            if (this.m_notifyProject != null && this.m_propertyChangedCallback != null)
            {
                this.m_notifyProject.PropertyChanged -= this.m_propertyChangedCallback;
            }
            this.m_propertyChangedCallback = null;
            this.m_notifyProject = null;
        }

        protected override void OnVisibilityChanged(bool oldValue, bool newValue)
        {
            base.OnVisibilityChanged(oldValue, newValue);

            if (this.m_notifyProject == null)
            {
                return;
            }

            // Removing first means at most one handler is ever attached, even after repeated
            // visibility changes; while hidden, none is.
            if (this.m_propertyChangedCallback != null)
            {
                this.m_notifyProject.PropertyChanged -= this.m_propertyChangedCallback;
            }
            this.m_propertyChangedCallback = null;

            if (newValue)
            {
                this.m_propertyChangedCallback = new PropertyChangedEventHandler(this.EstimatedSizeControl_PropertyChanged);
                this.m_notifyProject.PropertyChanged += this.m_propertyChangedCallback;

                MusicStudio.Interfaces.IMusicTracks tracks = this.m_notifyProject as MusicStudio.Interfaces.IMusicTracks;
                if (tracks != null)
                {
                    this.updateSize(tracks.EstimatedSize);
                }
            }
        }

        void EstimatedSizeControl_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The notification is named EstimatedFileSize, while the value is read from the
            // sender's EstimatedSize property.
            if (e.PropertyName == "EstimatedFileSize")
            {
                this.updateSize((sender as MusicStudio.Interfaces.IMusicTracks).EstimatedSize);
            }
        }

        private void updateSize(long size)
        {
            string strSizeIndicator = "Estimated size: %SIZE%";

            // In the designer the built-in English text is used. At run time the localized string
            // is looked up by key, with the same text as fallback.
            if (!AppInfo.IsDesignMode)
            {
                strSizeIndicator = Ash_Lang2.Interop.Lang._(
                    "MusicStudio.Controls.SizeControl.EstimatedSize",
                    "Estimated size: %SIZE%"
                );
            }
            
            String strSize = Classes.Converters.BytesToSizeStringConverter.bytesToString(size);

            // The %SIZE% placeholder is replaced by the byte count as formatted by
            // BytesToSizeStringConverter.
            this.labelSize.Content = strSizeIndicator.Replace("%SIZE%", strSize);
        }
    }
}
