/*
 * Keeps the genre list: the FileTag default genres plus genres the user added. User genres are
 * stored one per line as UTF-8 in a file in the local app data folder. GetGenres merges that file
 * with the defaults, and StoreGenreList writes back only the entries that are not defaults. The
 * add and delete helpers change AppInfo.GenreList; delete does so only after a confirmation shown
 * through the UI dispatcher.
 */
#region USING_DIRECTIVES

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;

using MusicStudio.Interop.Classes;
using MusicStudio.Dialogs;
using Ash_Inet;

using Ash_Lang2.Interop;

using Common.Logging;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

#endregion USING_DIRECTIVES

namespace MusicStudio.Classes
{
    public static class GenreListHelper
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// This name is appended directly to the path from AppInfo.GetCurrentLocalAppDataPath, so
        /// that path has to end with a separator.
        /// </summary>
        private static readonly string GENRE_FILE_NAME = "userdefined_genres.txt";

        private static List<string> m_aRemovedUserGenres = new List<string>();

        ///<summary>Returns a list of genres including all genres the user has defined and those
        ///from the FileTag file.</summary>
        ///<returns></returns>
        public static List<string> GetGenres()
        {
            List<string> aRes = new List<string>();
            aRes.AddRange(FileTag.GenreList);

            // A null path, a missing file or a read error leaves only the default genres, and
            // exceptions are swallowed. Empty lines are skipped, and duplicates of defaults are
            // not removed.
            try
            {
                string sPath = AppInfo.GetCurrentLocalAppDataPath();
                if (sPath != null)
                {
                    sPath += GENRE_FILE_NAME;
                    if (File.Exists(sPath))
                    {
                        string[] aGenres = File.ReadAllLines(sPath, System.Text.Encoding.UTF8);
                        foreach (string sGenre in aGenres)
                        {
                            if (sGenre != null && sGenre.Length > 0)
                            {
                                aRes.Add(sGenre);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            aRes.Sort();
            // The empty entry is inserted after sorting, so it is always first.
            aRes.Insert(0, "");
            return aRes;
        }
    

        ///<summary>Stores all user defined genres.</summary>
        ///<param name="aGenres"></param>
        public static void StoreGenreList(IEnumerable<string> aGenres)
        {
            try
            {
                // Except drops default genres and also collapses duplicates, e.g. "MyGenre" listed
                // twice is written once. An empty entry that is not a default is written as an
                // empty line, which GetGenres skips when reading.
                List<string> aUserGenres = new List<string>(aGenres.Except(FileTag.GenreList));

                // An empty user list is still written, so the file is cleared when the last
                // user genre has been removed.
                if (aUserGenres == null) return;

                string sPath = AppInfo.GetCurrentLocalAppDataPath();
                if (sPath == null) return;

                sPath += GENRE_FILE_NAME;

                File.WriteAllLines(sPath, aUserGenres.ToArray(), System.Text.Encoding.UTF8);
            }
            catch (Exception)
            {
            }


        }


        public static void AddGenreIfNotInList(string sGenre)
        {
            // Only the in-memory AppInfo.GenreList changes; nothing is written to the genre file
            // here.
            if (sGenre == null || sGenre.Length < 1 || AppInfo.GenreList.Contains(sGenre))
            {
                return;
            }
            AshInetManager.AnalyticsManagerAddInfo(Codeman.Features.MUSICSTUDIO_FEATURE_USERDEFINEDGENREADDED, sGenre);
            AppInfo.GenreList.Add(sGenre);
        }

        public static void DeleteGenreIfUserDefined(string sGenre)
        {
            // Whether a genre is a default is checked against FileTag.GenreList. A null or empty
            // name also gets the cannot-delete message.
            if (sGenre == null || sGenre.Length < 1 || FileTag.GenreList.Contains(sGenre))
            {
                string sMsg = Ash_Lang2.Interop.Lang._("MusicStudio.GenreComboBox.Message.CanNotDeleteGenre.Text", "The genre '%GENRE_NAME%' is a default value and cannot be deleted.");
                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Ash_Lang2.Interop.Lang._("MusicStudio.GenreComboBox.Message.DeleteGenre.Caption", "Delete genre"), sMsg.Replace("%GENRE_NAME%", sGenre), false);
            } 
            else
            {
                Action<string> act = delegate(string _genre)
                {
                    string sText = Ash_Lang2.Interop.Lang._("MusicStudio.GenreComboBox.Message.DeleteGenre.Text", "Do you really want to remove the genre '%GENRE_NAME%'?");
                    if (MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Ash_Lang2.Interop.Lang._("MusicStudio.GenreComboBox.Message.DeleteGenre.Caption", "Delete genre"), sText.Replace("%GENRE_NAME%", _genre), true))
                    {
                        AshInetManager.AnalyticsManagerAddInfo(Codeman.Features.MUSICSTUDIO_FEATURE_USERDEFINEDGENREREMOVED, _genre);
                        AppInfo.GenreList.Remove(_genre);
                    }
                };
                // BeginInvoke queues the confirmation on the UI dispatcher and returns at once, so
                // the genre is still listed when this method returns. It is removed only if the
                // user confirms.
                Application.Current.Dispatcher.BeginInvoke(act, sGenre);
            }
        }
    }
}
