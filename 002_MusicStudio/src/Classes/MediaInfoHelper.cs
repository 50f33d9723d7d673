/*
 * Creates MediaInfo file objects for Peru.Uri values, making sure the MediaInfo DLL is loaded
 * first. GetMediaFileInfo performs the load and the construction under one static lock. It returns
 * null for null, empty or folder URIs and on any failure, which it logs. LoadDllIfNeeded and
 * UnloadDll pass straight through to MusicStudio.Interop.MusicStudio.
 */
using System;

using Common.Logging;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

using MusicStudio.Interop;

namespace MusicStudio.Classes
{
    public class MediaInfoHelper
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private static object mediaFileCreatorLock = new object();
        /// <summary>
        /// Loads the MediaInfo DLL, if needed.
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static Amf2_Mediainfo.Interop.MediaFile GetMediaFileInfo(Peru.Uri uri)
        {
            if (uri == null || uri.IsEmpty || uri.IsFolder)
            {
                return null;
            }
            Amf2_Mediainfo.Interop.MediaFile mfile = null;

            // Only the load and the creation are serialized; the returned object is used without
            // this lock.
            lock (mediaFileCreatorLock)
            {
                try
                {
                    LoadDllIfNeeded();
                    mfile = new Amf2_Mediainfo.Interop.MediaFile(uri);
                }
                catch (Exception ex)
                {
                    log.Info("Error getting Mediainfo file instance for: " + uri.ToString());
                    log.Exception(ex);
                    mfile = null;
                }
            }
            return mfile;
        }

        public static void LoadDllIfNeeded()
        {
            MusicStudio.Interop.MusicStudio.LoadMediaInfoDllIfNeeded();
        }

        public static void UnloadDll()
        {
            MusicStudio.Interop.MusicStudio.UnloadMediaInfoDllIfNeeded();
        }
    }
}
