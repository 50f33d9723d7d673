/*
 * Progress indicator control whose content is defined entirely in its XAML.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace MusicStudio.Controls.Progress
{
    /// <summary>
    /// Interaction logic for ProgressControl.xaml
    /// </summary>
    public partial class ProgressControl : UserControl
    {
        /**
         * Default Constructor.
         */
        public
            ProgressControl()
            :
                base()
        {
            // Loads the control's XAML layout.
            this.InitializeComponent();
        }

        /**
         * Destructor
         */
        ~ProgressControl()
        {
        }
    }
}
