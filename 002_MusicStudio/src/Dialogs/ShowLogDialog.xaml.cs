/*
 * Shows a log text passed in by the caller, without an abort button and without blurring the main
 * window. Once its content has rendered, it adds a Save button, either to the base dialog's bottom
 * panel or, if there is none, to row 2 of the layout grid. Clicking Save opens a Windows Forms
 * save dialog that suggests a desktop file named from the application name and the current time.
 * It writes the shown text to the chosen file, and if writing fails it logs the error and tells
 * the user.
 */
#region Using Directives

using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using Common.Logging.Interfaces;

#endregion // Using Directives


namespace MusicStudio.Dialogs
{
  /// <summary>
  /// Interaction logic for ShowLogDialog
  /// </summary>
  public partial class ShowLogDialog : BaseDialog
  {
    // Local Enumerations -----------------------------------------------------

    // Local Structures -------------------------------------------------------

    // Local Constants --------------------------------------------------------

    // Local Variables --------------------------------------------------------
    private static readonly ILog log           = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

    #region Construction
    /// <summary>
    /// Constructor.
    /// 
    /// Show the log for a given project
    /// </summary>
    /// <param name="owner">The dialog owner (parent window)</param>
    /// <param name="sLogText">The log's text</param>
    public ShowLogDialog(Window owner, string        sLogText) : base("")
    {
      InitializeComponent();

      this.Owner      = owner;

      // This dialog only displays text, so there is nothing to abort.
      ShowAbortButton = false;
      BlurMainWindow  = false;

      // Set values from constructor
      LogTextBlock.Text = sLogText;

    } // ShowLogDialog

    #endregion Construction

    // Destructor cleans up allocated resources -------------------------------

    // Eventhandling ----------------------------------------------------------
    #region SaveButton_Click
    /// <summary>
    /// Handles button "Save" clicked
    /// </summary>
    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
      // Open file save dialog
		  var saveFileDialog = new System.Windows.Forms.SaveFileDialog
		                         	{
		                         		InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
		                         		FileName = Codeman.ApplicationName + " - Log - " + DateTime.Now.ToString("u").Replace(":", "-"),
		                         		DefaultExt = ".txt",
		                         		Filter = "Log File (.txt)|*.txt"
		                         	};


      // Nothing is written unless the user confirms. The suggested name uses the "u" time pattern
      // yyyy-MM-dd HH:mm:ssZ with its colons turned into hyphens, since Windows file names cannot
      // contain colons.
      if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        var logFilename = saveFileDialog.FileName;

        // File.CreateText replaces an existing file of the same name.
        try
        {
          // Create a new file
          using (StreamWriter sw = File.CreateText(logFilename))
          {
            // Saves exactly the text shown in the dialog.
            sw.Write(LogTextBlock.Text);
          }
        }
        catch (Exception ex)
        {
          log.Info("Error writing log file");
          log.Exception(ex);

          // The %ERROR_MESSAGE% placeholder in the translated text is filled with the exception's
          // message.
          string sMessage = Lang._("MusicStudio.ShowLogDialog.CouldNotSaveLogFileError", "Could not write the log file. The system reported the error:\n%ERROR_MESSAGE%");
          sMessage = sMessage.Replace("%ERROR_MESSAGE%", ex.Message);

          MusicStudioMessagebox.ShowMessage(
                AppInfo.MainWindow,
                Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                sMessage,
                false);
        } // catch
      } // if
    } // SaveButton_Click

    #endregion SaveButton_Click

    #region Window_ContentRendered
    /// <summary>
    /// The button is added in code here rather than in the constructor, so it joins the base
    /// dialog's panel once the window has rendered.
    /// </summary>
    private void Window_ContentRendered(object sender, EventArgs e)
    {
      // Add button
		Button saveLogButton = new Button
		                         	{
		                         		Content = Lang._("MusicStudio.Dialogs.ShowLog.ButtonLabel.SaveLog", "Save"),
		                         		Style =
		                         			(Style)
		                         			Application.Current.Resources["MusicStudio.Style.Button"]
		                         	};
    	saveLogButton.Click += new RoutedEventHandler(SaveButton_Click);

      // The bottom panel belongs to the base dialog and may be null.
      if (m_BottomPanel != null)
      {
        m_BottomPanel.Children.Add(saveLogButton);
      }
      else
      {
        // The row is set before the button is added, so it goes into row 2 of the grid and not row
        // 0.
        saveLogButton.SetValue(Grid.RowProperty, 2);
        LayoutRoot.Children.Add(saveLogButton);
      }

    } // Window_ContentRendered
    #endregion Window_ContentRendered

    // Overrides/Overloads ----------------------------------------------------

    // Event-trigger ----------------------------------------------------------

    // Properties -------------------------------------------------------------

    // Helper-Functions -------------------------------------------------------
  } // class ShowLogDialog
} // namespace MusicStudio.Dialogs
