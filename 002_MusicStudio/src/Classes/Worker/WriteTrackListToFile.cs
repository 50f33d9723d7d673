/*
 * Base class for workers that encode audio into a file. A track list or ready-made track XML is
 * opened as an AudioSource in the codec's format and handed to a TrackConverter, which writes the
 * target. DoWriteTrackListToFile serializes a track list and passes it to
 * DoWriteXmlTrackListToFile, which does the encoding. Subclasses supply AudioConvert_CallbackFunc
 * for progress and abort handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Peru;

using Common.Logging.Classes;
using Common.Logging.Interfaces;

using Ash_Lang2.Interop;

using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;


namespace MusicStudio.Classes.Worker
{
    public abstract class WriteTrackListToFile : WorkerBase
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Created once in the constructor and reused for every conversion, so the delegate stays
        /// referenced for the worker's whole lifetime.
        /// </summary>
        private AudioEncoder.AudioEncoderCallback progressCallback = null;

        public WriteTrackListToFile()
        {
            this.progressCallback = new AudioEncoder.AudioEncoderCallback(this.AudioConvert_CallbackFunc);
        }

        /// <summary>
        /// Receives converter progress; implementations return whether the worker is still running.
        /// </summary>
        protected abstract bool AudioConvert_CallbackFunc(double progress, int streamIndex);

        protected void DoWriteTrackListToFile(List<MusicStudio.Classes.Editor.Track> trackList, ICodec codec, Peru.Uri targetURI)
        {
            if (trackList == null)
            {
                throw new ArgumentNullException("DoWriteTrackListToFile: trackList = null");
            }
            // An empty list is rejected before serialization, so no empty track XML is produced.
            if (trackList.Count < 1)
            {
                throw new ArgumentException("DoWriteTrackListToFile: trackList is empty");
            }
            if (codec == null)
            {
                throw new ArgumentNullException("DoWriteTrackListToFile: codec = null");
            }
            if (targetURI == null)
            {
                throw new ArgumentNullException("DoWriteTrackListToFile: targetURI = null");
            }
            if (targetURI.IsEmpty || targetURI.IsFolder)
            {
                throw new ArgumentNullException("DoWriteTrackListToFile: targetURI is no file");
            }

            String xmlTrackList = MusicStudio.Classes.Editor.TrackXmlWriter.createXmlFromTracklist(trackList);

            this.DoWriteXmlTrackListToFile(xmlTrackList, codec, targetURI);
        }

        protected void DoWriteXmlTrackListToFile(String xmlTrackList, ICodec codec, Peru.Uri targetURI)
        {
            if (xmlTrackList == null)
            {
                throw new ArgumentNullException("DoWriteXmlTrackListToFile: xmlTrackList = null");
            }
            if (xmlTrackList.Length<1)
            {
                throw new ArgumentException("DoWriteXmlTrackListToFile: xmlTrackList is empty");
            }
            if (codec == null)
            {
                throw new ArgumentNullException("DoWriteXmlTrackListToFile: codec = null");
            }
            if (targetURI == null)
            {
                throw new ArgumentNullException("DoWriteXmlTrackListToFile: targetURI = null");
            }
            if (targetURI.IsEmpty || targetURI.IsFolder)
            {
                throw new ArgumentNullException("DoWriteXmlTrackListToFile: targetURI is no file");
            }

            MusicStudio.Interop.Classes.AudioSource audioSource = null;

            MusicStudio.Classes.TrackConverter converter = null;

            try
            {
                // The XML is opened with the codec's sample rate, channel count and bytes per
                // sample.
                audioSource = new AudioSource(
                    xmlTrackList,
                    codec.SampleRate,
                    codec.Channels,
                    codec.BytesPerSample);

                if (audioSource == null || audioSource.IsOk == false)
                {
                    throw new Exception("could not create audio source from trackxml: " + xmlTrackList);
                }

                converter = new MusicStudio.Classes.TrackConverter(audioSource, codec, targetURI, false);

                // The progress delegate is set before Execute, so conversion progress reaches the
                // subclass callback.
                converter.ConvertCallback = this.progressCallback;
                converter.Execute();
            }
            catch (MusicStudio.Interop.Exceptions.MusicStudioInteropException e)
            {
                // Interop errors are recorded in LastError and LastErrorUserMessage and not
                // rethrown, so the caller returns normally; every other exception propagates after
                // the finally block.
                log.Exception(e);

                this.LastError = e;
                this.LastErrorUserMessage = e.Message;
            }
            finally
            {
                // The source is disposed and a collection forced whether the conversion succeeded
                // or failed.
                converter = null;

                if (audioSource != null)
                {
                    audioSource.Dispose();
                }
                audioSource = null;

                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }
        }
    }
}
