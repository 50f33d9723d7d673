using System;
using System.Collections.Generic;
using System.Linq;
using MusicStudio.Classes;

using MusicStudio.Interfaces;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using Ash_Lang2.Interop;
using Peru;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Playlist.Interop;
using System.Collections.ObjectModel;
using MusicStudio.Interop;
using MusicStudio.Interop.Classes;

namespace MusicStudio.Classes
{
  /// <summary>
  /// Static helpers shared by the app: URI and path conversion, file-dialog filter strings,
  /// playlist reading, progress maths and visual-tree lookup. Every member is static and keeps no
  /// state apart from the logger.
  /// </summary>
  public static class Utils
  {
    /// <summary>
    /// Creates a copy of the given URI.
    /// If the given URI is null or empty, NULL will be returned.
    /// </summary>
    /// <param name="uri"></param>
    /// <returns></returns>
    public static Peru.Uri ClonePeruUri(Peru.Uri uri)
    {
      if (uri == null || uri.IsEmpty)
        return null;

      // The clone is rebuilt from the string form, so an URI whose text is empty still yields null
      // even though it was not reported as empty.
      string sOriginalURI = uri.ToString();
      if (sOriginalURI == null || sOriginalURI.Length < 1)
        return null;

      return new Peru.Uri(sOriginalURI);
    }

    /// <summary>
    /// Converts the given uri to a native path. 
    /// If the supplied uri is not convertable to a native path, the
    /// original string will be returned.
    /// </summary>
    /// <param name="uri"></param>
    /// <returns></returns>
    public static string PeruUriToString(Peru.Uri uri)
    {
      if (uri == null || uri.IsEmpty)
        return "";

      // Kept as the fallback because the native-path conversion can fail or return nothing for
      // URIs that do not map to a local file.
      string sOriginalURI = uri.ToString();

      {
        // Any exception from the conversion is swallowed on purpose, so a caller always gets a
        // string, never an exception.
        try
        {
          string sUriNativePath = Peru.Pathes.UriToNativePath(uri);
          if (sUriNativePath != null && sUriNativePath.Length > 0)
            return sUriNativePath;
        }
        catch (System.Exception)
        {
        }
      }
      return sOriginalURI;
    }

    /// <summary>
    /// Converts the uri to a path that can be displayed in TrackListView.
    /// Leading slashes are removed, the fragment is removed, all escapes are set to the unescaped
    /// representation.
    /// </summary>
    /// <param name="uri"></param>
    /// <returns></returns>
    public static string PeruUriToDisplayPath(Peru.Uri uri, bool bRemoveFragment = true, bool bRemoveScheme = true)
    {
      if (uri == null || uri.IsEmpty)
        return "";

      // Works on the native path when one exists, so the scheme, slash and fragment steps below
      // only act on URIs that stay in URI form.
      string originalURI = PeruUriToString(uri);
      string transformed = originalURI;

      {
        {
          if (bRemoveScheme)
          {
            string schemeToRemove = uri.Scheme;
            if (schemeToRemove != null && schemeToRemove.Length > 0)
              transformed = transformed.Replace(schemeToRemove + ":", "");
          }
      	  {
      	    // Strips every leading slash, so "///a/b" becomes "a/b".
      	    while (transformed.StartsWith("/")) { transformed = transformed.Substring(1); }
      	  }
          // LastIndexOf keeps any earlier '#' that belongs to a file name, so "a#b.mp3#3" becomes
          // "a#b.mp3".
          int hashPosition = transformed.LastIndexOf("#");
          if (bRemoveFragment && hashPosition >= 0)
            transformed = transformed.Remove(hashPosition);
          
          {
            // Swaps the escaped path text for the unescaped one, e.g. "%20" back to a space; if
            // the escaped path no longer occurs in the string, nothing changes.
            transformed = transformed.Replace(uri.EscapedPath, uri.Path);
          }
        }
      }
      return transformed;
    }

    /// <summary>
    /// Converts the uri string to a path that can be displayed in TrackListView.
    /// Scheme is removed, fragment is removed.
    /// </summary>
    /// <param name="sUri"></param>
    /// <returns></returns>
    public static string PeruUriToDisplayPath(string sUri, bool bRemoveFragment = true, bool bRemoveScheme = true)
    {
      if (sUri == null || sUri.Length < 1)
        return "";

      string transformed = sUri;
      {
        if (bRemoveScheme)
        {
          // Only a "://" separator counts as a scheme here; a drive path like "C:\x" is left as it
          // is.
          int nScheme = transformed.IndexOf("://");
          if (nScheme >= 0)
            transformed = transformed.Substring(nScheme + 3);
        }
        int hashPosition = transformed.LastIndexOf("#");
        if (bRemoveFragment && hashPosition >= 0)
          transformed = transformed.Remove(hashPosition);
      }
      return transformed;
    }

    /// <summary>
    /// Converts the given URI string or native path to an Peru URI.
    /// If the given string was empty or could not be interpreted,
    /// null will be returned.
    /// </summary>
    /// <param name="sUri"></param>
    /// <returns></returns>
    public static Peru.Uri PeruUriFromString(string sUri)
    {
      if (sUri == null || sUri.Length <= 0)
        return null;

      Peru.Uri uri = null;

      try
      {
        // A start index of 2 skips a drive letter, so "C:/music" is read as a native path while
        // "file:/..." is read as a URI. A string shorter than 2 characters throws here and ends up
        // as null.
        if (sUri.IndexOf(":/", 2) >= 0)
        {
          uri = new Peru.Uri(sUri);
        }
        else
        {
          uri = Peru.Pathes.NativePathToUri(sUri);
        }
      }
      catch (System.Exception)
      {
        uri = null;
      }
      return uri;
    }

    /// <summary>
    /// Builds an audio-CD track address under the drive URI. For example, index 3 gives
    /// ".../Track03.cda" and index 12 gives ".../Track12.cda". driveURI must not be null.
    /// </summary>
    public static Peru.Uri makeTrackURI(Peru.Uri driveURI, int nIndex)
    {
      string sNewTrackURI = driveURI.ToString();
      if(!sNewTrackURI.EndsWith("/"))
        sNewTrackURI += "/";

      sNewTrackURI += "Track";

      // Pads only to two digits; a negative index also gets a "0" put in front of it.
      if (nIndex < 10)
        sNewTrackURI += "0";
      sNewTrackURI += nIndex.ToString();

      sNewTrackURI += ".cda";

      return new Peru.Uri(sNewTrackURI);
    }

    /// <summary>
    /// Creates a new file format string from a given sub folder path and a given
    /// file format. 
    /// 
    /// e.g.: 
    /// Sub-folder: "Artist/Album/", format: "%track-num#02%_%title%" will lead to 
    /// "Artist\Album\%track-num#02%_%title%".
    /// 
    /// This function should also work for "Artist/Album" and "Artist/Album/", but
    /// it is very important that the file format string does not start with a \ or /.
    /// </summary>
    /// <param name="sSubFolder"></param>
    /// <param name="sFileFormat"></param>
    /// <returns></returns>
    public static string CombineSubFolderAndFileFormatToSubPath(string sSubFolder, string sFileFormat)
    {
      if (sSubFolder == null || sSubFolder.Length < 1)
        return sFileFormat;

      // Forward slashes become backslashes and doubled separators are collapsed, so
      // "Artist//Album" becomes "Artist\Album\".
      string sResult = sSubFolder.Replace("/", "\\");
      if (!sResult.EndsWith("\\"))
        sResult += "\\";

      {
        // Repeats until no "\\" pair is left, because one pass over "\\\" leaves "\\" behind.
        while (sResult.IndexOf("\\\\") != -1)
          sResult = sResult.Replace("\\\\", "\\");
      }
      sResult += sFileFormat;
      return sResult;
    }

    /// <summary>
    /// Returns the same URI with the temp extension added before any fragment. For example,
    /// "x.wav#2" becomes "x.wav" + extension + "#2". It returns null for folders.
    /// </summary>
    public static Peru.Uri getTempFileUri(Peru.Uri fileUri)
    {
      if (fileUri == null || fileUri.IsFolder)
        return null;

      string sFileUri = fileUri.ToString();
      string sFragment = fileUri.EscapedFragment;

      if (sFragment == null || sFragment.Length < 1)
      {
        sFileUri += Constants.MusicStudioTempExtension;
      }
      else
      {
        // Replaces every place the fragment text occurs, not only the tail, so fragment text that
        // also appears in the path would be changed there too.
        sFileUri = sFileUri.Replace(sFragment, Constants.MusicStudioTempExtension + sFragment);
      }
      return new Peru.Uri(sFileUri);
    }

    public static Peru.Uri getRelativePeruUriFromString(string sPath, bool bIsFolder)
    {
      // Bail fast out if string is empty
      if (sPath == null || sPath.Length < 1)
        return null;

      // Normalize all slashes to back slashes.
      string sTemp = sPath.Replace("/", "\\");

      // Finally see if this is a folder that does not end with a slash. Then add a trailing slash to 
      // indicate a folder.
      if (bIsFolder && !sTemp.EndsWith("\\"))
        sTemp += "\\";

      // Always read as a native path; a trailing backslash is what marks a folder for the
      // conversion.
      return Peru.Pathes.NativePathToUri(sTemp);
    }
    public static string makeImageFilterStringForCoverArtsDialog()
    {
      string filter = string.Empty;

      // Filter format is "name|patterns|name|patterns". The "All Supported Files" entry is put
      // first and the last '|' is trimmed.
      string filtername = Lang._("MusicStudio.codecfactory.filter", "%FILTERNAME% Files");
      filter += filtername.Replace("%FILTERNAME%", "JPEG");
      string[] jpegExtArr = { "*.jpg", "*.jpeg", "*.jpe" };
      filter += "|" + string.Join(";", jpegExtArr) + "|";
      filter += filtername.Replace("%FILTERNAME%", "PNG");
      string[] pngExtArr = { "*.png" };
      filter += "|" + string.Join(";", pngExtArr) + "|";
      filter += filtername.Replace("%FILTERNAME%", "BMP");
      string[] bmpExtArr = { "*.bmp" };
      filter += "|" + string.Join(";", bmpExtArr) + "|";
      string sFilterString = Lang._("MusicStudio.codecfactory.filter.allsupportedfiles", "All Supported Files") + "|" +
          string.Join(";", jpegExtArr) + ";" +
          string.Join(";", pngExtArr) + ";" +
          string.Join(";", bmpExtArr) + "|" ;
      filter = sFilterString + filter;
      // Removes the trailing separator left by the last pair, because a dialog filter must have an
      // even number of '|'-separated parts.
      return filter.TrimEnd("|".ToCharArray());
    }
    /// <summary>
    /// Creates a file filter that represents all supported filename extensions from the
    /// loaded codec plugins. Never Add a trailing '|'.
    /// </summary>
    /// <returns></returns>
    public static string makeFilterStringForDialog(bool bVideo, bool bAudio, bool withAllSupported)
    {
      // We have to display only the plugins extensions since those are the
      // supplied by the INPUT plugins.
      PluginExtensions pluginExtension = null;
      string sFilterName = string.Empty;

      // Video and audio both false falls into the combined branch, the same as both true.
      if (bVideo && !bAudio)
      {
        pluginExtension = new PluginExtensions(PluginExtensions.TypeEnum.VIDEO);
        sFilterName = Lang._("MusicStudio.codecfactory.VideoFiles", "Video files");
      }
      else if (!bVideo && bAudio)
      {
        pluginExtension = new PluginExtensions(PluginExtensions.TypeEnum.AUDIO);
        sFilterName = Lang._("MusicStudio.codecfactory.AudioFiles", "Audio files");
      }
      else
      {
        // The flags are combined bitwise, so TypeEnum is treated as a flags enum here.
        pluginExtension = new PluginExtensions(PluginExtensions.TypeEnum.VIDEO | PluginExtensions.TypeEnum.AUDIO);
        sFilterName = Lang._("MusicStudio.codecfactory.AudioVideoFiles", "Audio/Video files");
      }
      if (pluginExtension == null)
        return string.Empty;

      if(pluginExtension.Count == 0)
        log.Warning("No plugin extensions found");
      string sFilterString = "";
      string sFilterString_All = "";
      string sAudioOrVideoExtensions = "";

      // pluginExtension has only extensions of the supplied plugins, that is video or audio only, or both
      for (int i = 0; i < pluginExtension.Count; ++i)
      {
        string sExt = pluginExtension[i];
        sAudioOrVideoExtensions += "*" + sExt + ";";
        sFilterString_All += "*" + sExt + ";";
      }
      // Disposed right after the extensions are copied out, because the plugin list is not needed
      // once the strings are built.
      pluginExtension.Dispose();
      pluginExtension = null;

      if (sAudioOrVideoExtensions.Length > 0)
      {
        sAudioOrVideoExtensions = sAudioOrVideoExtensions.Substring(0, sAudioOrVideoExtensions.Length - 1);

        sFilterString += sFilterName;
        sFilterString += "|" + sAudioOrVideoExtensions + "|";
      }
      if (withAllSupported && sFilterString_All.Length > 0)
      {
        sFilterString_All = sFilterString_All.Substring(0, sFilterString_All.Length - 1);

        sFilterString += Lang._("MusicStudio.codecfactory.filter.allsupportedfiles", "All Supported Files") + "|" +
          sFilterString_All + "|";
      }
      if (sFilterString.Length > 0)
      {
        // Cuts the final '|' so no empty filter entry is left; with no extensions at all an empty
        // string is returned.
        sFilterString = sFilterString.Substring(0, sFilterString.Length - 1);
      }

      log.Info("Created file filter: '" + sFilterString + "'");
      return sFilterString;
    }
    /// <summary>
    /// Builds one "All Supported Files" entry, one entry per codec and a playlist entry. The
    /// all-entry takes its patterns either from the audio plugins or from the codecs, never both.
    /// </summary>
    public static string makeFilterStringForDialog(ReadOnlyCollection<MusicStudio.Interfaces.ICodec> codecs, bool withAllSupported, bool withPluginExtensions, bool withPlaylists)
    {
      string sFilterString = "";
      List<string> playlistLists = null;
      if (withPlaylists)
        playlistLists = getSupportedPlaylistFileExtensions();

      if (withAllSupported)
      {
        string sFilterString_All2 = Lang._("MusicStudio.codecfactory.filter.allsupportedfiles", "All Supported Files");
        string sFilterString_All = "";
        // We have to display only the plugins extensions since those are the
        // supplied by the INPUT plugins.
        if (withPluginExtensions)
        {
          // Audio plugins only; video extensions never show up in this all-entry.
          PluginExtensions pluginExtension = new PluginExtensions(PluginExtensions.TypeEnum.AUDIO);
          for (int i = 0; i < pluginExtension.Count; ++i)
          {
            string sExt = pluginExtension[i];
            sFilterString_All += "*" + sExt + ";";
          }
          pluginExtension.Dispose();
          pluginExtension = null;
        }
        else
        {
          foreach (ICodec objCodec in codecs)
          {
            foreach (string sCodecExtension in objCodec.FileExtension)
            {
              sFilterString_All += "*" + sCodecExtension + ";";
            }
          }
        }
        if (withPlaylists)
        {
          foreach (string pe in playlistLists)
          {
            sFilterString_All += "*" + pe + ";";
          }
        }
        if (sFilterString_All.Length > 0)
          sFilterString_All = sFilterString_All.Substring(0, sFilterString_All.Length - 1);

        // With no patterns this still adds "All Supported Files|" followed by an empty pattern
        // part.
        sFilterString += sFilterString_All2 + "|" + sFilterString_All + "|";
      }

      foreach (ICodec objCodec in codecs)
      {
        string sFilterString_AsOne = "";

        foreach (string sCodecExtension in objCodec.FileExtension)
        {
          sFilterString_AsOne += "*" + sCodecExtension + ";";
        }

        // A codec with no extensions still gets an entry whose pattern part is empty.
        if (sFilterString_AsOne.Length > 0)
          sFilterString_AsOne = sFilterString_AsOne.Substring(0, sFilterString_AsOne.Length - 1);

        string sFilterName = Lang._("MusicStudio.codecfactory.filter", "%FILTERNAME% Files");
        sFilterName = sFilterName.Replace("%FILTERNAME%", objCodec.Name);

        sFilterString += sFilterName + "|" + sFilterString_AsOne + "|";
      }
      if (withPlaylists)
      {
        string pls = "";
        foreach (string pe in playlistLists)
        {
          pls += "*" + pe + ";";
        }
        if (pls.Length > 0)
        {
          string sFilterName = Lang._("MusicStudio.codecfactory.filter.PlaylistFiles", "Playlist Files");
          pls = pls.Substring(0, pls.Length - 1);
          sFilterString += sFilterName + "|" + pls + "|";
        }
      }
      // Drops the trailing '|' from the last entry.
      if (sFilterString.Length > 0)
        sFilterString = sFilterString.Substring(0, sFilterString.Length - 1);

      log.Info("Created file filter: '" + sFilterString + "'");
      return sFilterString;
    }

    /// <summary>
    /// Gathers the extensions of every registered playlist type; duplicates from different types
    /// are kept. Each type object is disposed after it is read.
    /// </summary>
    public static List<string> getSupportedPlaylistFileExtensions()
    {
      int nTypes = PlaylistFactory.PlaylistTypeCount;
      List<string> extensions = new List<string>();
      for (int i = 0; i < nTypes; ++i)
      {
        PlaylistType type = PlaylistFactory.GetPlayListType(i);
        if (type == null)
          continue;

        string[] extArr = type.Extensions;
        if (extArr != null && extArr.Count() > 0)
        {
          extensions.AddRange(type.Extensions);
        }
        type.Dispose();
        type = null;
      }
      return extensions;
    }

    /// <summary>
    /// String overload: it converts the path, delegates, and disposes the temporary URI it created.
    /// </summary>
    public static List<string> getPlaylistPathsForFile(string sPlaylistFile)
    {
      Peru.Uri playlistFile = PeruUriFromString(sPlaylistFile);
      List<string> resultList = getPlaylistPathsForFile(playlistFile);
      if (playlistFile != null)
        playlistFile.Dispose();
      return resultList;
    }
    public static List<string> getPlaylistPathsForFile(Peru.Uri playlistFile)
    {
      List<string> resultList = new List<string>();

      {
        // Unsupported, empty or folder inputs give an empty list, never null.
        if (playlistFile == null || playlistFile.IsEmpty || playlistFile.IsFolder || !PlaylistFactory.IsPlaylistSupported(playlistFile))
          return resultList;
      }
      PlaylistFile playlist = PlaylistFactory.LoadPlaylist(playlistFile);
      if (playlist == null)
        return resultList;

      int count = playlist.ItemCount;
      for (int i = 0; i < count; ++i)
      {
        PlaylistItem item = playlist.GetItem(i);
        if (item == null)
          continue;
        // The URI is taken before the item is disposed and is used after that.
        Peru.Uri itemFile = item.Uri;
        item.Dispose();
        item = null;

        if (itemFile == null || itemFile.IsEmpty)
          continue;

        resultList.Add(PeruUriToString(itemFile));
      }
      // Dispose file manually, so that they get unloaded and we do not 'eat' 
      // to much memory.
      playlist.Dispose();
      playlist = null;

      return resultList;
    }

    /// <summary>
    /// This extracts the file extension from a file path. A trailing
    /// "#xxx" will be ignored. The function will return null if the
    /// filePath is null or does not contain a valid
    /// file URI. Because of this the return value has to be checked for
    /// null, that is no file extension could be found.
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public static string getFileExtensionFromFilePath(string filePath)
    {
      if(filePath == null || filePath.Length < 1)
        return null;
      
      string sExtension = null;
      try
      {
        // A null result from PeruUriFromString throws here and is caught, which sends it to the
        // manual fallback.
        sExtension = PeruUriFromString(filePath).FileExtension;
      }
      catch (System.Exception)
      {
        sExtension = null;
      }
      
      // Extension could not be resolved, let's do it manually
      if(sExtension == null || sExtension.Length < 1)
      {
        int nPos = filePath.LastIndexOf(".");
        // A dot in the last position does not count, so "name." gives null rather than ".".
        if(nPos >= 0 && nPos < filePath.Length-1)
        {
          // The fallback keeps any "#fragment" and returns from the last dot on, e.g. "a.mp3#2"
          // gives ".mp3#2".
          sExtension = filePath.Substring(nPos);
        }
      }
      return sExtension;
    }


    /// <summary>
    /// Calculate from the current progress in % for the current file a common
    /// progress in % for all files processed.
    /// </summary>
    /// <param name="progress"></param>
    /// <param name="index"></param>
    /// <param name="count"></param>
    /// <returns></returns>
    public static double calculateAllProgress(double progress, int index, int count)
    {
      // progress is the fraction of the current file and index is the 0-based file number. For
      // example, index 2, progress 0.5 and count 4 give 2.5/4 = 0.625. A NaN progress gives 0.
      if (!System.Double.IsNaN(progress))
      {
        double temp = index * 1.0;
        temp += progress;
        // The check on temp > 0 skips the division for a zero total; with a count of 0 and a
        // positive total the result is infinity.
        if (temp > 0)
          temp /= count;

        return temp;
      }

      return 0.0;
    }


    public static string printCodec(MusicStudio.Interfaces.ICodec codec)
    {
      string sString = "";
      sString += "Name: " + codec.Name;
      sString += " (SampleRate: " + codec.SampleRate.ToString();
      sString += ", Channels: " + codec.Channels.ToString();
      sString += ", BytesPerSample: " + codec.BytesPerSample.ToString();
      sString += ", AudioQuality: " + codec.AudioQuality.ToString();
      sString += ", KBitRateNominal: " + codec.KBitRateNominal.ToString();
      sString += ", KBitRateMin: " + codec.KBitRateMin.ToString();
      sString += ", KBitRateMax: " + codec.KBitRateMax.ToString() + ")";
      return sString;
    }
    /// <summary>
    /// Crawl up the visual tree to find the first anchestor of the given type or null
    /// if none found. If bReturnTopMost is set to true, it will search upwards the visual
    /// tree until no anchestor of the given type could be found and then return the anchestor
    /// that was visited just before the first anchestor was not found... 
    /// If bReturnTopMost is false the first anchestor found is returned.
    /// </summary>
    /// <typeparam name="T">Any class type; an anchestor is returned when it is a T.</typeparam>
    /// <param name="current"></param>
    /// <param name="bReturnTopMost"></param>
    /// <returns></returns>
    public static T FindAnchestor<T>(this DependencyObject current, bool bReturnTopMost = false) where T : class
    {
      do
      {
        // The first step tests current itself, so the element passed in can be the result.
        if (current is T)
        {
          // Check if we want to continue in the visual tree if the type occours more
          // than once.
          if (bReturnTopMost)
          {
            // In top-most mode the search recurses from the parent and keeps the highest match on
            // the path; if there is none above, current is returned.
            DependencyObject theAnchestor = FindAnchestor<T>(VisualTreeHelper.GetParent(current), bReturnTopMost) as DependencyObject;
            if (theAnchestor != null && theAnchestor is T)
              return theAnchestor as T;
          }
          // Otherwise return the first anchestor for the type T found.
          return current as T;
        }
        if (current == null)
          return default(T);
        current = VisualTreeHelper.GetParent(current);
      }
      while (current != null);
      return default(T);
    }

    /// <summary>
    /// The default epsilon is the smallest positive double, which is close to exact equality. Two
    /// NaNs count as equal.
    /// </summary>
    public static bool IsDoubleEqual(double first, double second, double epsilon = double.Epsilon)
    {
      if (Double.IsNaN(first) || Double.IsNaN(second))
        return Double.IsNaN(first) && Double.IsNaN(second);
      
      return Math.Abs(first - second) <= epsilon;
    }

    /// <summary>
    /// Checks if a string contains control characters like newline a.s.o.
    /// </summary>
    /// <param name="sInput"></param>
    /// <returns></returns>
    public static bool StringContainsControlCharacters(string sInput)
    {
      if (sInput == null || sInput.Length < 1)
        return false;

      // \p{C} covers all Unicode "Other" categories: control, format, surrogate, private-use and
      // unassigned characters, not only newlines.
      return System.Text.RegularExpressions.Regex.IsMatch(sInput, "[\\p{C}]");
    }
    /// <summary>
    /// Removes all control characters from the given string.
    /// </summary>
    /// <param name="sInput"></param>
    /// <returns></returns>
    public static string StripControlCharacters(string sInput)
    {
      if (sInput == null || sInput.Length < 1)
        return "";

      return System.Text.RegularExpressions.Regex.Replace(sInput, "[\\p{C}]", "");
    }


    /// <summary>
    /// Declared last, but as a static field it is still set before any static method runs.
    /// </summary>
    private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

  }
}
