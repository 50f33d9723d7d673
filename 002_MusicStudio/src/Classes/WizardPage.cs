using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Common;
using MusicStudio.Interfaces;

using MusicStudio.Dialogs;
using MusicStudio.Controls;
using MusicStudio.Pages;


namespace MusicStudio.Classes
{
	/// <summary>
	/// This is some basic sample class implementing the IWizardPage.
	/// You can use it or create your own.
	/// </summary>
	public class WizardPage : UserControl, IMusicStudioWizardPage, IWizardPage
	{
    /// <summary>
    /// Bindable property for PageTitle. 
    /// </summary>
    public static readonly DependencyProperty PageTitleProperty =
        DependencyProperty.Register("PageTitle", typeof(string), typeof(WizardPage), new PropertyMetadata(GetDefaultPageTitle()));


    /// <summary>
    /// Set this to true, in OnLeavePage() of you inherit classes if you
    /// don't want that 'MainMenuPage' asks by MUST what to do.
    /// 
    /// This is normaly used by wizards that are called from MainMenuPage.
    /// MainMenuPage is actually the root page and by backing right up
    /// to it sometimes you want not to ask again what to do.
    /// 
    /// This member will be reset to false each time the page is loaded.
    /// </summary>
    public bool GoBackToMainPageWithoutWarning { get; set; }

    /// <summary>
    /// Current page title
    /// </summary>
    public string PageTitle
    {
      get { return (string)GetValue(PageTitleProperty); }
      set { SetValue(PageTitleProperty, value); }
    }

    protected static string GetDefaultPageTitle()
    {
      // In the designer a placeholder title is shown; at run time the default title is empty.
      if (AppInfo.IsDesignMode)
        return "Current page title";
      return "";
    }

    public virtual string HelpTopic { get; set; }

    public virtual IWizardPage Next { get; set; }
    public virtual IWizardPage Prev { get; set; }


    public WizardPage()
    {
      // Applies the shared wizard style only when no style is set already; this needs an
      // application resource with that key.
      if (Style == null)
        Style = (Style)Application.Current.Resources["MusicStudio.Style.WizardPage"];
    }

    public virtual bool CanLeavePage(bool nextPage)
    {
      // Only stepping back can be blocked, and only when the previous page is the main menu.
      if (!nextPage)
      {
        if (Prev != null && Prev is MainMenuPage)
        {
          if (GoBackToMainPageWithoutWarning)
            return true;
          // Returns false when the user does not confirm, which keeps the page open.
          if (!MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, MainWindow.BackToHomeMessageCaption, MainWindow.BackToHomeMessageMessage, true))
            return false;
        }
      }
      return true;
    }

    public virtual void OnEnter(bool nextPage)
    {
      // Cleared on every entry, so a skip set by an earlier visit does not carry over.
      GoBackToMainPageWithoutWarning = false;
      // The main window shows this page's title under the job name.
      AppInfo.MainWindowTitleControl.PageTitleText.SetBinding(TextBlock.TextProperty, new Binding("PageTitle") { Source = this });
      if(AppInfo.Project != null)
        AppInfo.Project.OnEnterPage(nextPage, this);
    }
    public virtual void OnEntered(bool nextPage)
    {
    }
    public virtual void OnLeave(bool nextPage)
    {
      if (AppInfo.Project != null)
        AppInfo.Project.OnLeavePage(nextPage, this);
    }
  }
}
