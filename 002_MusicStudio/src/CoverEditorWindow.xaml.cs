/*
 * Places a CoverEditorHwndHost in the window's grid at construction, forwards Idle calls to it,
 * and removes and disposes it in Dispose.
 */
using System.Windows;
using System.Windows.Controls;
using MusicStudio.Classes;

namespace MusicStudio
{
    /// <summary>
    /// Interaction logic for CoverEditorWindow.xaml
    /// </summary>
    public partial class CoverEditorWindow : Window
    {
        public CoverEditorHwndHost ContentHost;

        public CoverEditorWindow()
        {
            // xaml
            InitializeComponent();
            
            // create
            ContentHost = new CoverEditorHwndHost();
            grid.Children.Add(ContentHost);
        }

        ~CoverEditorWindow()
        {
        }

        public void Dispose()
        {
            // The host leaves the grid before it is disposed.
            grid.Children.Clear();
            ContentHost.Dispose();
            ContentHost = null;
        }

        /// <summary>
        /// Works only before Dispose, which sets ContentHost to null.
        /// </summary>
        internal void Idle()
        {
            ContentHost.Idle();
        }
    }
}
