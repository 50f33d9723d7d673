/*
 * Writes one playlist file that lists every track of the project, in the format given by the
 * project's playlist extension. If PlaylistFactory does not support the resulting path, nothing is
 * written. Any exception is only logged, so a failed playlist does not stop the caller.
 */
using System;

using Peru;

using Common.Logging.Classes;
using Common.Logging.Interfaces;

using Ash_Lang2.Interop;

using Playlist.Interop;
using MusicStudio.Classes.Projects;


namespace MusicStudio.Classes.Worker
{
    public class PlaylistGeneratorWorker : WorkerBase
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private PlaylistGeneratorProject project = null;

        public PlaylistGeneratorWorker(PlaylistGeneratorProject project)
        {
            this.DoThrowExceptionsOnExecute = false;
            this.project = project;
        }

        protected override void DoExecute()
        {
            // The playlist path joins the selected folder's string form, the file name and the
            // extension with no separator added, so the folder string must already end with one.
            try
            {
                // was a playlist name was given and the playlist type is supported?
                String tmpPlaylistName = this.project.SelectedFolder.ToString() + this.project.Filename + this.project.PlaylistExtension.FileExtension;
                Peru.Uri playlistUri = new Peru.Uri(tmpPlaylistName);
                bool bPlaylistGeneratorSupported = PlaylistFactory.IsPlaylistSupported(playlistUri);

                if (bPlaylistGeneratorSupported)
                {
                    PlaylistFile playlist = PlaylistFactory.GetEmptyPlaylist();

                    foreach (MusicTrack musicTrack in this.project.Tracks)
                    {
                        Peru.Uri Fileuri = musicTrack.SourceURI;
                        // Relative entries are computed against the folder that will contain the
                        // playlist, not against the track's own folder.
                        if (this.project.PlaylistExtension.IsRelativePath == true)
                        {
                            // MakeRelative changes the object it is called on, so work on a copy.
                            Fileuri = new Peru.Uri(musicTrack.SourceURI.ToString());
                            Fileuri.MakeRelative(playlistUri.ParentFolderURI);
                        }
                        playlist.AddItem(Fileuri, musicTrack.Filename);
                    }
                    PlaylistFactory.SavePlaylist(playlist, playlistUri);
                }
            }
            catch (Exception e)
            {
                log.Exception(e);
            }
        }
    }
}
