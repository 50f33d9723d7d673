using MusicStudio.Classes.Worker;
using MusicStudio.Interfaces;
using Peru;
using Ash_Lang2.Interop;
using Adav2.Interop.Types;
using MusicStudio.Codecs;


namespace MusicStudio.Classes.Projects
{
    /// <summary>
    /// Class for burning a file disc
    /// </summary>
    class BurnFormatProject : BurnProjectBase, ISelectedCodec
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public BurnFormatProject(ICodec codec)
        {
            // A null codec means a mixed format disc: files are estimated by their own size, not
            // by codec output.
            if (codec != null) /* null means mixed format mode */
            {
                estimateType = EstimateType.CODEC;
                IsMixedMode = false;

                // Analytics WORKAROUND: Need to check mixed mode last because it is the most general case
                if (codec is MP3Codec)
                    Ash_Inet.AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_BURNMP3DISC);
                if (codec is WMACodec)
                    Ash_Inet.AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_BURNWMADISC);
            }
            else
            {
                estimateType = EstimateType.FILE;
                IsMixedMode = true;

                // Analytics WORKAROUND: Need to check mixed mode last because it is the most general case
                Ash_Inet.AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_BURNMIXEDFORMATDISC);
            }
                
            Codec = codec;
        }

        /// <summary>
        /// Gets the iD.
        /// </summary>
        /// <value>The iD.</value>
        public override string ID
        {
            get 
            {
                // ID holds the codec ID, for example a codec with ID "mp3" gives "burnmp3format".
                return Codec == null ? "burnmixedformat" : string.Format("burn{0}format", Codec.ID); 
            }
        }

        public override bool CanLeavePage(bool nextPage, Common.IWizardPage page)
        {
            if (nextPage == false)
                return true;


            if (!base.CanLeavePage(nextPage, page))
                return false;

            return true;
        }

        public override IWorker CreateWorker()
        {
            return new BurnFormatWorker(this);
        }

        public ICodec Codec
        {
            get;
            set;
        }

        public override object TracklistDescription
        {
            get       
            {
                // Returns null for a codec other than MP3 or WMA.
                if (Codec == null) // mixed format mode
                    return Lang._("MusicStudio.classes.BurnFormatProject.Mixed.TracklistDescription", "Please add files for your mixed disc.");
                else if (Codec is MP3Codec)
                    return Lang._("MusicStudio.classes.BurnFormatProject.Mp3.TracklistDescription", "Please add files for your MP3 disc.");
                else if (Codec is WMACodec)
                    return Lang._("MusicStudio.classes.BurnFormatProject.Wma.TracklistDescription", "Please add files for your WMA disc.");
                else
                    return null;
            }
        }

        public override long DesiredSize
        {
            // Burn size follows the base estimate, which is codec or file based per the
            // constructor.
            get { return EstimatedSize; }
        }

        public override void Load(string baseID)
        {
            /* Nothing to do for burn format project because all settings are already loaded (like bitrate or quality in application settings) */
        }

        public override void Store(string baseID)
        {
            /* Nothing to do for burn format project because all settings are already stored (like bitrate or quality in application settings) */
        }

        /// <summary>
        /// Gets a boolean value if is mixed format disc
        /// </summary>
        /// <value><c>true</c> if this instance is mixed mode; otherwise, <c>false</c>.</value>
        public bool IsMixedMode
        {
            get;
            set;
        }
    }
}
