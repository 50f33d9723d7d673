/*
 * Runs the application's startup and shutdown around a native interop layer. The BeforeStartup
 * handler reads the command line first: "-u" sets uninstall mode and ends with exit code 0, and
 * "-open <path>" records a file that exists. Otherwise it asks the native side whether startup may
 * go on. OnStartup then sets up, in order, the native log proxy, the crash handler, the language
 * files, native initialization and the current language, before AppInfo and the factories. OnExit
 * shuts AppInfo down, then removes the log proxy before disposing the log manager, and
 * de-initializes the native layer last.
 */
using System;
using System.Linq;
using System.Windows;
using Ash_Inet;
using Ash_Lang2;
using Common;
using Common.Logging.Classes;
using LangID2.Interop;
using MusicStudio.Interop;
using MusicStudio.Classes;
using Peru;

namespace MusicStudio
{
  public partial class App : AshApplication
  {
    private static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();

    public string OpenFile { get; set; }
    public bool DoUnInstall { get; set; }

    #region constructors
    public App()
    {
      this.BeforeStartup += new AshStartupEventHandler(this.App_BeforeStartup);
      this.OpenFile = null;
      this.DoUnInstall = false;
    }

    private bool App_BeforeStartup(object sender, StartupEventArgs e)
    {
      // "-u" is checked first and wins. "-open" also needs a second argument that names an
      // existing file. For example, ["-OPEN", "C:\a.mp3"] with that file present sets OpenFile to
      // "C:\a.mp3"; otherwise OpenFile stays null.
      if (e.Args.Count() > 0 && e.Args[0].ToLower().Equals("-u"))
        this.DoUnInstall = true;
      else
        if (e.Args.Length >= 2 && e.Args[0].ToLower().Equals("-open") && Peru.System.FileExists(Peru.Pathes.NativePathToUri(e.Args[1])))
        this.OpenFile = e.Args[1];

      if (this.DoUnInstall)
      {
        // Uninstall mode returns before OnBeforeStartup, so the native layer is never asked in
        // that case.
        Environment.ExitCode = 0;
        return false;
      }

      int retval = Interop.MusicStudio.OnBeforeStartup();

      // A nonzero native result is logged and turned into false; zero gives true.
      if (retval != 0)
      {
        log.Warning("BeforeStartup error: " + retval.ToString());
        return false;
      }

      return true;
    }
    #endregion

    protected override void OnStartup(StartupEventArgs e)
    {
      base.OnStartup(e);

      // Hands the native layer the global log manager pointer; OnExit removes this same pointer
      // before disposing the log manager.
      Interop.MusicStudio.AddProxyLogManager(Peru.LogManager.GetGlobalLogmanagerInstancePtr());
      this.initCrashhandler();
      this.initLangs();
      // InitStartup runs after the crash handler and the language files are set up. If it fails,
      // it throws and the remaining steps below never run.
      this.initDllMainApp();
      // Reads AppInfo.ValueStore, which runs AppInfo's static constructor and opens the registry
      // store before AppInfo.Init is called.
      this.setCurrentLanguage();

      AppInfo.Init();
      MusicStudio.Classes.CodecFactory.Init();
      MusicStudio.Classes.PlaylistExtensionFactory.Init();
      // Extended search is off unless the registry setting says otherwise.
      Interop.MusicStudio.ExtendedSearch = AppInfo.ValueStore.LoadBool(Constants.Registry_Drive_Setting_ExtendedSearch, false);
      log.Info("-> Extended Drive Search: " + Interop.MusicStudio.ExtendedSearch.ToString());

      // Subscribed only after the initial language is set, so later language changes are passed on
      // to the native layer.
      AshLangManager.LanguageChanged += new EventHandler(AshLangManager_LanguageChanged);
    }

    protected override void OnExit(ExitEventArgs e)
    {
      AppInfo.ShutDown();
      Adav2.Interop.ADAV.Deinit();
      DiscInfoHelper.ClearCoverImageCache();

      Interop.MusicStudio.RemoveProxyLogManager(Peru.LogManager.GetGlobalLogmanagerInstancePtr());
      Peru.LogManager.Instance.Dispose();

      Interop.MusicStudio.DeInitAll();
      base.OnExit(e);
    }

    private void AshLangManager_LanguageChanged(object sender, EventArgs e)
    {
      MusicStudio.Interop.MusicStudio.SetLanguageID(Ash_Lang2.AshLangManager.CurrentLanguage);
    }

    public void AddAshInetCrashReports()
    {
      // Queued files are cleared first, so repeated calls don't add duplicates; then every log and
      // crash file is added.
      Ash_Inet2.ainet_ProblemReportClearFiles();
      string[] fileList = this.GetLogFileList_AllLogsAndAllCrashes();
      foreach (string file in fileList)
        Ash_Inet2.ainet_ProblemReportAddFile(file);
    }

    #region private methods
    private void initDllMainApp()
    {
      log.Info("InitStartup");

      int res = Interop.MusicStudio.InitStartup();

      if (res != 0) { throw new Exception("error during InitStarttup"); }
    }

    private void initLangs()
    {
      log.Info("initializing languages");

      // All four language sets are registered from the same LanguagePath folder under different
      // names.
      AshLangManager.AddEx(Pathes.NativePathToUri(LanguagePath).ToString(), "peru");
      AshLangManager.AddEx(Pathes.NativePathToUri(LanguagePath).ToString(), "portal");
      AshLangManager.AddEx(Pathes.NativePathToUri(LanguagePath).ToString(), "CommonCS");
      AshLangManager.AddEx(Pathes.NativePathToUri(LanguagePath).ToString(), "MusicStudioCS");
    }

    private void initCrashhandler()
    {
      log.Info("initializing musicstudio_shared crashhandler");

      string crashLogFileName = CreateCrashlogFilenameForLibrary("musicstudio_shared.dll");
      Interop.MusicStudio.InitCrashhandler(crashLogFileName, "MusicStudio", "");
    }

    private void setCurrentLanguage()
    {
      // Uses the stored id, or the system language id if none is stored; an empty result falls
      // back to "en-us".
      string langname = AppInfo.ValueStore.LoadString(Constants.Registry_LanguageId, LanguageID.SystemLanguageID.FullID);
      if (langname.Length == 0)
        langname = "en-us";

      log.Info("setting the current language to " + langname);

      AshLangManager.CurrentLanguage = new LanguageID(langname);
      Interop.MusicStudio.SetLanguageID(AshLangManager.CurrentLanguage);
    }
    #endregion

    public void ShowHelp(string sTopic)
    {
      // Looks for a localized .chm file named with the "MusicStudio-" prefix; if none is found, it
      // falls back to the en-us file.
      Peru.Uri fileUri = AshLangManager.FindLocalizedFile(Peru.Pathes.NativePathToUri(LanguagePath), "MusicStudio-", string.Empty, ".chm");

      if (fileUri == null)
        fileUri = Peru.Pathes.NativePathToUri(LanguagePath + "\\MusicStudio-en-us.chm");

      // The help opens only if the file exists, but the uri is disposed in either case.
      if (fileUri != null && Peru.System.FileExists(fileUri))
      {
        var help = Peru.HelpManager.CreateHelp(fileUri);
        help.ShowTopic(sTopic);
        help.Dispose();
      }

      if (fileUri != null)
        fileUri.Dispose();
    }
  }
}
