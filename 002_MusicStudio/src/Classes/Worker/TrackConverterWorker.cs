using Common;

namespace MusicStudio.Classes.Worker
{
    public class TrackConverterWorker : AshBackgroundWorker
    {
        /// <summary>
        /// creates a new worker
        /// </summary>
        public TrackConverterWorker()
            : base()
        {            
            this.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one leaves WorkerSupportsCancellation unset.
        /// </summary>
        public TrackConverterWorker(TrackConverter converter)
        {
            TrackConverter = converter;
        }

        /// <summary>
        /// the track converter this worker is using
        /// </summary>
        public TrackConverter TrackConverter { get; set; }

    }
}
