/*
 * Builds Track objects for the editor. createTrackFromUri opens an audio file through AudioSource
 * and takes its duration. When asked, it also collects the interleaved sample values into separate
 * left and right amplitude arrays while reporting progress to a caller-supplied handler.
 * createTestTrackWithAmplitudeData fills a Track with sine and cosine amplitudes computed from
 * time instead of reading a file. In both cases the two channel arrays end up with equal length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peru;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Interop.Classes;
using Uri = Peru.Uri;

namespace MusicStudio.Classes.Editor
{
    public class TrackUtils
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        
        /// <summary>
        /// Delegate, um waehrend dem erfassen des Tracks den progress zu erfragen.
        /// </summary>
        /// <param name="uri">uri des Tracks</param>
        /// <returns>false = falls abgebrochen werden soll</returns>
        public delegate bool CreateTrackFromUriHandler(Uri uri, double fProgress);


        /// <summary>
        /// Es wird ein Track aus der Uri erstellt.
        /// I.d.R. wird diese Methode direkt vom Thread aufgerufen.
        /// </summary>
        /// <param name="uri">uri der Audiodatei.</param>
        /// <param name="callback">Delegate, um waehrend dem erfassen des Tracks den progress zu erfragen.</param>
        public static Track createTrackFromUri(Uri uri, bool bFetchStreamSamples, CreateTrackFromUriHandler callback)
        {
            // Null, empty and folder Uris return null without opening anything.
            if (uri == null || uri.IsEmpty || uri.IsFolder) { return null; }

            Track trackResult = null;
            AudioSource audioSource = null;
            try
            {
                audioSource = new AudioSource(uri, 44100, 2, 2, bFetchStreamSamples);
                if (audioSource != null && audioSource.IsOk)
                {
                    // The track covers the source from 0 to its full duration.
                    trackResult = new Track(uri, 0.0F, audioSource.Duration);

                    if (bFetchStreamSamples)
                    {
                        trackResult.Amplitudes = new TrackAmplitudeData();
                        List<float> leftChannelList = new List<float>();
                        List<float> rightChannelList = new List<float>();

                        // Samples arrive interleaved, left then right, so even positions go to the
                        // left list and odd positions to the right. The handler's answer is passed
                        // back to FetchStreamSamples, and with no handler it answers true.
                        AudioSource.FetchStreamSamplesCallbackHandler fetchStreamCallback = delegate(AudioSource audioSrc, double fProgress, float[] aSamples)
                        {
                            for (int n = 0; n < aSamples.Length; n += 2)
                            {
                                leftChannelList.Add(aSamples[n]);
                                rightChannelList.Add(aSamples[n + 1]);
                            }
                            if (callback == null) { return true; }
                            return callback(uri, fProgress);
                        };

                        // The channel arrays are set only after FetchStreamSamples returns, and
                        // they hold whatever samples were delivered up to then.
                        audioSource.FetchStreamSamples(fetchStreamCallback, TrackConstants.TrackValueInterval);
                        trackResult.Amplitudes.LeftChannelAmplitude = leftChannelList.ToArray();
                        trackResult.Amplitudes.RightChannelAmplitude = rightChannelList.ToArray();
                    }
                    // The source is disposed here and set to null so the finally block does not
                    // dispose it a second time. If anything throws earlier, the finally block
                    // disposes it instead.
                    audioSource.Dispose();
                    audioSource = null;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, not rethrown. The result is null unless the Track was
                // already created, in which case that Track is returned.
                log.Info("createTrackFromUri Exception for: " + uri.ToString());
                log.Exception(ex);
            }
            finally
            {
                if (audioSource != null)
                {
                    audioSource.Dispose();
                }
                audioSource = null;

            }
            return trackResult;
        }

        public static Track createTestTrackWithAmplitudeData(double fTrackStart, double fSourceStart, double fSourceEnd, double fCompleteSourceDuration, double fMaxAmplitude)
        {
            // => TrackAmplitude
            Track trackResult = new Track(null, fSourceStart, fSourceEnd);
            trackResult.TrackStart = fTrackStart;
            trackResult.Amplitudes = new TrackAmplitudeData();

            // There is one value per interval across the whole source duration, plus one for time
            // 0. Example: a duration of 10 with an interval of 0.5 gives 20 + 1 = 21 values.
            int nValues = (int)(fCompleteSourceDuration / TrackConstants.TrackValueInterval) + 1;
            trackResult.Amplitudes.LeftChannelAmplitude = new float[nValues];
            trackResult.Amplitudes.RightChannelAmplitude = new float[nValues];

            for (int n = 0; n < nValues; n++)
            {
                double fTime = n * TrackConstants.TrackValueInterval;

                // The left channel follows the sine and the right the cosine of the time, both
                // scaled by fMaxAmplitude.
                trackResult.Amplitudes.LeftChannelAmplitude[n] = (float)(Math.Sin(fTime) * fMaxAmplitude);
                trackResult.Amplitudes.RightChannelAmplitude[n] = (float)(Math.Cos(fTime) * fMaxAmplitude);
            }
            return trackResult;
        }
    }
}
