namespace MusicStudio.Classes.Projects
{
    using Ash_Inet;
    using Ash_Lang2.Interop;
    using Common;
    using MusicStudio.Classes;
    using MusicStudio.Classes.Worker;
    using MusicStudio.Interfaces;
    using System;

    /// <summary>
    /// Edits tags in place. Only tracks whose files support tags are accepted.
    /// </summary>
    public class EditFileTagsProject : MusicTracksProject, IProject, IDisposable
    {
        public EditFileTagsProject()
        {
            AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_EDITFILETAGS);
            // Makes the shared track list show tag editing.
            base.editFileTags = true;
        }

        public override bool CanLeavePage(bool nextPage, IWizardPage page)
        {
            return base.CanLeavePage(nextPage, page);
        }

        public override void CleanUp()
        {
            base.CleanUp();
        }

        public override IWorker CreateWorker()
        {
            // The second argument is passed as true for this job.
            return new EditFileTagsWorker(this, true);
        }

        /// <summary>
        /// Tag editing writes into the source files, so there are no output settings to load or
        /// store.
        /// </summary>
        public override void Load(string baseID)
        {
        }

        /// <summary>
        /// Returning false rejects the track before the base handling runs.
        /// </summary>
        protected override bool OnTrackLoaded(MusicTrack track)
        {
            if (!track.SupportsFileTags)
            {
                return false;
            }
            return base.OnTrackLoaded(track);
        }

        public override void Store(string baseID)
        {
        }

        public override string ID
        {
            get
            {
                return "editfilestags";
            }
        }

        public override object TracklistDescription
        {
            get
            {
                return Lang._("MusicStudio.classes.EditFileTagsProject.TracklistDescription", "Please add the files you want to tag.");
            }
        }
    }
}
