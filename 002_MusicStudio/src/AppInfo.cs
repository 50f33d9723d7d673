/*
 * Holds application-wide state in static members: the registry value store, native features, the
 * current project, the player and its lock, main window references and a lazily loaded genre list.
 * The static constructor creates PlayerLock and opens the value store; in design mode the store is
 * skipped and ValueStore stays null. Init copies Features from the native layer, so it must run
 * after native initialization. ShutDown clears the project and player, disposes the store, then
 * saves the genre list if it was ever loaded. Replacing Project disposes the previous project and
 * forces a garbage collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using MusicStudio.Classes;
using Ash_Inet;
using Common.Logging.Classes;
using MusicStudio.Controls;
using MusicStudio.Interop;
using MusicStudio.Interfaces;
using Portal;
using Common;

namespace MusicStudio
{
  public static class AppInfo
  {
    #region variables
    private static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();
    public static readonly bool IsDesignMode = DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject());

    private static MusicStudio.Interfaces.IProject project = null;

    private static Peru.ValueStore valueStore = null;
    private static Features features = null;

    private static ObservableCollection<string> _genreList = null;
    #endregion

    #region constructors
    static AppInfo()
    {
      AppInfo.PlayerLock = new object();
      initValueStore();
    }

    private static void initValueStore()
    {
      if (AppInfo.IsDesignMode == true) { return; }

      log.Info("InitValueStore");

      // Backslashes become slashes, so a key such as "Software\A\B" gives
      // "registry:HKEY_CURRENT_USER/Software/A/B".
      string valueStoreUri = "registry:HKEY_CURRENT_USER/" + Codeman.WindowsRegistryKey.Replace("\\", "/");
      var uri = new Peru.Uri(valueStoreUri);

      AppInfo.valueStore = Peru.ValueStore.CreateValueStore(uri, Peru.ValueStore.Access.ReadAndWrite);

      // A failed creation is only logged, so ValueStore may be null for callers.
      if (AppInfo.valueStore == null)
        log.Error("valuestore is null. Uri: " + valueStoreUri);

      uri.Dispose();
    }
    #endregion



    #region public properties
    public static Features Features { get { return AppInfo.features; } }
    public static MainWindow MainWindow { get; set; }
    public static IWizardPage MainPage { get; set; }
    public static Common.Wizard.Interfaces.IWizard Wizard { get; set; }

    public static TitleContentControl MainWindowTitleControl { get; set; }

    public static List<Ash_Inet2.InAppMessageType> InAppMessages { get; set; }
    #endregion

    #region public static properties
    public static Peru.ValueStore ValueStore { get { return AppInfo.valueStore; } }
    /// <summary>
    /// Guard all access with PlayerLock; Clear disposes and nulls this under that lock.
    /// </summary>
    public static MusicStudio.Interop.Player Player { get; set; }
    /// <summary>
    /// we need this, cause if AppInfo.Player is disposed, it is possible its accessed from another thread.
    /// so i used mutual exclutions. Just use this to lock your player access
    /// </summary>
    public static object PlayerLock { get; set; }
    #endregion

    #region public static methods
    public static void Init()
    {
      // Features stays null until this runs.
      AppInfo.features = Interop.MusicStudio.Features;
    }

    public static void ShutDown()
    {
      // The project and player are released before the value store is disposed.
      AppInfo.Clear();

      if (AppInfo.valueStore != null)
      {
        AppInfo.valueStore.Dispose();
        AppInfo.valueStore = null;
      }

      // The genre list is saved only if the GenreList getter loaded it during this run.
      if (_genreList != null)
      {
        GenreListHelper.StoreGenreList(_genreList);
        _genreList = null;
      }
    }

    public static void Clear()
    {
      // Goes through the Project setter, so the current project is disposed.
      AppInfo.Project = null;
      lock (AppInfo.PlayerLock)
      {
        if (AppInfo.Player != null)
        {
          AppInfo.Player.Dispose();
          AppInfo.Player = null;
        }
      }
    }
    #endregion

    public static MusicStudio.Interfaces.IProject Project
    {
      get { return AppInfo.project; }
      set
      {
        // The previous project is disposed before the new value is stored.
        bool isProjectSet = (AppInfo.project != null);
        if (isProjectSet)
          AppInfo.project.Dispose();

        //set the project
        if (value != null)
          log.Info("AppInfo.project was set to " + value.GetType().FullName);
        else
          log.Info("AppInfo.project was set to null");

        AppInfo.project = value;

        // A full collection and finalizer wait happen only when an earlier project existed, so the
        // first assignment skips them.
        if (isProjectSet)
        {
          GC.Collect();
          GC.WaitForPendingFinalizers();
        }
      }
    }

    public static T GetProjectAs<T>()
    {
      // Gives default(T), null for reference types, when no project is set or it isn't a T.
      if (AppInfo.project is T)
      {
        return (T)AppInfo.project;
      }
      else
      {
        return default(T);
      }
    }

    public static ObservableCollection<string> GenreList
    {
      get
      {
        // Built once on first access by copying GenreListHelper.GetGenres() into an observable
        // collection.
        if (AppInfo._genreList == null)
        {
          var list = GenreListHelper.GetGenres();
          AppInfo._genreList = new ObservableCollection<string>();
          foreach (string item in list)
            AppInfo._genreList.Add(item);
        }
        return _genreList;
      }
    }

    public static string GetCurrentLocalAppDataPath()
    {
      try
      {
        string directory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        if (directory == null)
          return null;

        if (!directory.EndsWith("\\"))
          directory += "\\";

        directory = directory + Codeman.ApplicationName + "\\";
        if (!Directory.Exists(directory))
          Directory.CreateDirectory(directory);

        return directory;
      }
      catch (Exception)
      {
      }

      return null;
    }
  }
}
