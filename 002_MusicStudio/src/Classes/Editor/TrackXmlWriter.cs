/*
 * Converts Track objects to and from an XML text whose root carries a Version attribute and a
 * Tracks element. Each Track holds its timing values, an optional Uri, an optional editor row
 * index and a Modifiers list of fade and equalizer entries. The two readers parse a string into a
 * flat list or into three editor rows. The three writers emit the same layout for a flat list, for
 * every row of a TrackEditorManager, or as one separate document per track. Numbers go out through
 * doubleToXmlString and come back through getDoubleValue, which swap the culture's decimal
 * separator for a dot so the text does not depend on the writing culture. Readers fall back to
 * defaults for missing or unparsable values, and return null only when the text is not XML or
 * lacks a root or Tracks element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections.ObjectModel;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace MusicStudio.Classes.Editor
{
    public class TrackXmlWriter
    {
        /// <summary>
        /// Used only by the two readers, to log XML that fails to load before they return null.
        /// </summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();


        #region Read
        /// <summary>
        /// Diese Funktion wird nur zum oeffnen von Playlists benutzt.
        /// </summary>
        /// <param name="sXml"></param>
        /// <returns></returns>
        public static List<Track> readTracklistFromXml(string sXml)
        {
            // => Dokument laden
            XmlDocument xmlRoot = new XmlDocument();
            // External resources referenced by the document, such as a DTD, are not fetched while
            // loading.
            xmlRoot.XmlResolver = null;
            try
            {
                xmlRoot.LoadXml(sXml);
            }
            catch (Exception ex)
            {
                // Malformed XML is logged and reported to the caller as null, not as an empty
                // list.
                log.Exception(ex);
                return null;
            }

            // => Root
            List<Track> trackList = new List<Track>();
            // GetElementsByTagName with "*" lists every element in document order, so index 0 is
            // the document element. Its name is not checked, so any root tag is accepted.
            XmlNodeList rootList = xmlRoot.GetElementsByTagName("*");
            if (rootList.Count == 0) { return null; }
            XmlElement root = (XmlElement)rootList[0];
            if (root == null) { return null; }

            // A missing or non-numeric Version attribute counts as version 1, which turns on the
            // fade timestamp shift below. The writers here always stamp version 3.
            int nVersion = getIntAttribute(root, "Version", 1);

            // => Tracks
            XmlElement tracks = getElementByTagName(root, "Tracks");
            // A document without a Tracks element yields null, while a Tracks element with no
            // Track children yields an empty list.
            if (tracks == null) { return null; }

            // GetElementsByTagName searches all descendants, so Track elements nested deeper than
            // direct children of Tracks are read as well.
            foreach (XmlElement xmlTrack in tracks.GetElementsByTagName("Track"))
            {
                // => Track
                Track track = new Track();
                // Every loaded track is typed Normal, because the writers never store the type and
                // leave Silent tracks out when saving.
                track.TrackType = Track.TrackTypeEnum.Normal;
                track.TrackStart = getDoubleValue(xmlTrack, "TrackStart", 0d);
                track.SourceStartTime = getDoubleValue(xmlTrack, "SourceStartTime", 0d);
                track.SourceEndTime = getDoubleValue(xmlTrack, "SourceEndTime", 0d);
                // When the Uri element is absent, which the writers do for tracks whose Uri is
                // null, SetUri receives an empty string.
                track.SetUri(getStringValue(xmlTrack, "Uri", ""));

                // => Modifier
                XmlElement xmlModifiers = getElementByTagName(xmlTrack, "Modifiers");
                if (xmlModifiers != null)
                {
                    foreach (XmlElement xmlModifier in xmlModifiers.GetElementsByTagName("Modifier"))
                    {
                        // A Modifier may hold a fade, an equalizer or both, and each is checked
                        // independently. The fade's Timestamp and Duration come from the Modifier
                        // element itself, while StartValue and EndValue come from the nested
                        // TrackModifierFade.
                        foreach (XmlElement xmlModifierFade in xmlModifier.GetElementsByTagName("TrackModifierFade"))
                        {
                            TrackModifierFade modifierFade = new TrackModifierFade();
                            modifierFade.Timestamp = getDoubleValue(xmlModifier, "Timestamp", 0d);
                            modifierFade.StartValue = getDoubleValue(xmlModifierFade, "StartValue", 0d);
                            modifierFade.EndValue = getDoubleValue(xmlModifierFade, "EndValue", 0d);
                            modifierFade.Duration = getDoubleValue(xmlModifier, "Duration", 0d);

                            // For version 1 documents the stored fade timestamp is shifted by the
                            // track's SourceStartTime, which must therefore already be read at
                            // this point. Example: SourceStartTime 5.0 and Timestamp 2.0 become
                            // 7.0, while in a version 3 file the timestamp stays 2.0.
                            if (nVersion <= 1) // Bugfix, dezember 2010
                            {
                                modifierFade.Timestamp += track.SourceStartTime;
                            }
                            track.TrackModifier.Add(modifierFade);
                        }

                        // => Equalizer
                        TrackModifierEqualizer modifierEqualizer = readModifierEqualizer(xmlModifier);
                        if (modifierEqualizer != null)
                        {
                            track.TrackModifier.Add(modifierEqualizer);
                        }
                    }
                }
                trackList.Add(track);
            }
            return trackList;
        }

        /// <summary>
        /// Diese Funktion wird nur zum oeffnen von Projekten benutzt.
        /// </summary>
        /// <param name="sXml"></param>
        /// <returns></returns>
        public static ObservableCollection<ObservableCollection<Track>> readTrackManagerFromXml(string sXml)
        {
            // => Dokument laden
            XmlDocument xmlRoot = new XmlDocument();
            // Loading and root checks work as in readTracklistFromXml. The difference is that each
            // track is placed in one of three editor rows according to its TracksEditorRowIndex.
            xmlRoot.XmlResolver = null;
            try
            {
                xmlRoot.LoadXml(sXml);
            }
            catch (Exception ex)
            {
                log.Exception(ex);
                return null;
            }

            // => Root
            ObservableCollection<ObservableCollection<Track>> trackList = new ObservableCollection<ObservableCollection<Track>>();
            // The three rows are created up front, so rows without tracks still appear as empty
            // collections and the index check below can rely on exactly three rows.
            for (int n = 0; n < 3; n++)
            {
                trackList.Add(new ObservableCollection<Track>());
            }

            XmlNodeList rootList = xmlRoot.GetElementsByTagName("*");
            if (rootList.Count == 0) { return null; }
            XmlElement root = (XmlElement)rootList[0];
            if (root == null) { return null; }

            int nVersion = getIntAttribute(root, "Version", 1);


            // => Tracks
            XmlElement tracks = getElementByTagName(root, "Tracks");
            if (tracks == null) { return null; }

            foreach (XmlElement xmlTrack in tracks.GetElementsByTagName("Track"))
            {
                // => Track
                Track track = new Track();
                track.TrackType = Track.TrackTypeEnum.Normal;
                track.TrackStart = getDoubleValue(xmlTrack, "TrackStart", 0d);
                track.SourceStartTime = getDoubleValue(xmlTrack, "SourceStartTime", 0d);
                track.SourceEndTime = getDoubleValue(xmlTrack, "SourceEndTime", 0d);
                track.SetUri(getStringValue(xmlTrack, "Uri", ""));
                // A missing or non-integer TracksEditorRowIndex, as in files written by
                // createXmlFromTracklist, gives row 0.
                int nTracksEditorRowIndex = getIntValue(xmlTrack, "TracksEditorRowIndex", 0);


                // => Modifier
                XmlElement xmlModifiers = getElementByTagName(xmlTrack, "Modifiers");
                if (xmlModifiers != null)
                {
                    foreach (XmlElement xmlModifier in xmlModifiers.GetElementsByTagName("Modifier"))
                    {
                        foreach (XmlElement xmlModifierFade in xmlModifier.GetElementsByTagName("TrackModifierFade"))
                        {
                            // => Fade
                            TrackModifierFade modifierFade = new TrackModifierFade();
                            modifierFade.Timestamp = getDoubleValue(xmlModifier, "Timestamp", 0d);
                            modifierFade.StartValue = getDoubleValue(xmlModifierFade, "StartValue", 0d);
                            modifierFade.EndValue = getDoubleValue(xmlModifierFade, "EndValue", 0d);
                            modifierFade.Duration = getDoubleValue(xmlModifier, "Duration", 0d);


                            // This applies the same version 1 shift as readTracklistFromXml, again
                            // after SourceStartTime has been read.
                            if (nVersion <= 1) // Bugfix, dezember 2010
                            {
                                modifierFade.Timestamp += track.SourceStartTime;
                            }
                            track.TrackModifier.Add(modifierFade);
                        }

                        // => Equalizer
                        TrackModifierEqualizer modifierEqualizer = readModifierEqualizer(xmlModifier);
                        if (modifierEqualizer != null)
                        {
                            track.TrackModifier.Add(modifierEqualizer);
                        }
                    }
                }
                // => Error
                if (nTracksEditorRowIndex >= 3 || nTracksEditorRowIndex < 0)
                {
                    // Indexes outside 0 to 2 are moved to row 0 instead of being rejected. For
                    // example, a stored index of 5 or -1 puts the track in the first row.
                    nTracksEditorRowIndex = 0;
                }
                // Tracks keep their document order within each row.
                trackList[nTracksEditorRowIndex].Add(track);
            }
            return trackList;
        }


        /// <summary>
        /// Reads the equalizer of one Modifier element, or returns null when it holds none.
        /// </summary>
        private static TrackModifierEqualizer readModifierEqualizer(XmlElement xmlModifier)
        {
            // The first TrackModifierEqualizer below this Modifier is used, and any further ones
            // are ignored.
            XmlElement xmlModifierEqualizer = getElementByTagName(xmlModifier, "TrackModifierEqualizer");
            if (xmlModifierEqualizer == null)
            {
                return null;
            }
            TrackModifierEqualizer modifierEqualizer = new TrackModifierEqualizer();
            // Timestamp and Duration are looked up under the Modifier element. The writers put the
            // Modifier's own Timestamp and Duration before the copies nested in the equalizer, so
            // the first match in document order is the Modifier-level one.
            modifierEqualizer.Timestamp = getDoubleValue(xmlModifier, "Timestamp", 0d);
            modifierEqualizer.Duration = getDoubleValue(xmlModifier, "Duration", 0d);

            // There are ten bands, matching the ten values the writers emit. Bands without a Value
            // element stay 0.
            double[] fDBValues = new double[10];
            XmlElement xmlEqualizerValues = getElementByTagName(xmlModifier, "Values");
            if (xmlEqualizerValues != null)
            {
                // Values are gathered from all descendants of the Modifier. Each Value's Index
                // attribute picks its slot, defaulting to 0 when absent or unparsable, and its
                // text is parsed with the same dot-to-culture conversion as other numbers.
                // Example: a Value with Index 3 and text -2.50 sets slot 3 to -2.5.
                foreach (XmlElement xmlEqualizerValue in xmlModifier.GetElementsByTagName("Value"))
                {
                    int nIndex = getIntAttribute(xmlEqualizerValue, "Index", 0);
                    fDBValues[nIndex] = getDoubleValue(xmlEqualizerValue.InnerText, 0d);
                }
            }
            modifierEqualizer.DBValues = fDBValues;
            return modifierEqualizer;
        }

        private static float[] parseFloatValues(string p)
        {
            string[] aValues = p.Split(' ');
            float[] aResult = new float[aValues.Length];

            for (int n = 0; n < aValues.Length; n++)
            {
                float fValue = 0.0F;
                if (float.TryParse(aValues[n], out fValue))
                {
                    aResult[n] = fValue;
                }
            }
            return aResult;
        }
        #endregion

        #region Write
        /// <summary>
        /// Formats with the fixed-point f specifier, which uses the current culture's default
        /// number of decimals, then swaps the culture's decimal separator for a dot. Example: with
        /// a comma separator and two decimals, 1.5 formats as 1,50 and is written as 1.50, and
        /// 0.126 is stored as 0.13. getDoubleValue reverses the swap on reading.
        /// </summary>
        private static string doubleToXmlString(double fValue)
        {
            return string.Format("{0:f}", fValue).Replace(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, ".");
        }


        /// <summary>
        /// Writes one document holding every non-silent track of the list, in list order and
        /// without row indexes. readTracklistFromXml reads it back, while readTrackManagerFromXml
        /// would put all of its tracks in row 0.
        /// </summary>
        public static string createXmlFromTracklist(List<Track> trackList)
        {
            System.IO.StringWriter writer = new System.IO.StringWriter();
            // WriteStartDocument is never called, so no XML declaration is emitted, and the text
            // collects in the StringWriter returned at the end.
            XmlTextWriter output = new XmlTextWriter(writer);
            output.WriteStartElement("MusicStudio");
            // Version 3 tells the readers not to apply the version 1 fade timestamp shift.
            output.WriteAttributeString("Version", "3");

            output.WriteStartElement("Tracks");
            foreach (Track track in trackList)
            {
                // Silent tracks are skipped entirely, so they are not restored on load.
                if (track.TrackType != Track.TrackTypeEnum.Silent)
                {
                    output.WriteStartElement("Track");
                    output.WriteElementString("TrackStart", doubleToXmlString(track.TrackStart));
                    output.WriteElementString("SourceStartTime", doubleToXmlString(track.SourceStartTime));
                    output.WriteElementString("SourceEndTime", doubleToXmlString(track.SourceEndTime));

                    // The Uri element is omitted for a null Uri, and readers then pass an empty
                    // string to SetUri.
                    if (track.Uri != null)
                    {
                        output.WriteElementString("Uri", track.Uri.ToString());
                    }

                    // The Modifiers element is written even when the track has no modifiers.
                    output.WriteStartElement("Modifiers");

                    foreach (ITrackModifier modifier in track.TrackModifier)
                    {
                        output.WriteStartElement("Modifier");
                        // Timestamp and Duration go on every Modifier whatever its type, and both
                        // readers take them from here.
                        output.WriteElementString("Timestamp", doubleToXmlString(modifier.Timestamp));
                        output.WriteElementString("Duration", doubleToXmlString(modifier.Duration));

                        // This is an exact type comparison, so an instance of a subclass of either
                        // modifier type matches neither branch and leaves a Modifier holding only
                        // Timestamp and Duration.
                        if (modifier.GetType().Equals(typeof(TrackModifierFade)))
                        {
                            output.WriteStartElement("TrackModifierFade");
                            output.WriteElementString("StartValue", doubleToXmlString((modifier as TrackModifierFade).StartValue));
                            output.WriteElementString("EndValue", doubleToXmlString((modifier as TrackModifierFade).EndValue));
                            output.WriteEndElement();
                        }

                        if (modifier.GetType().Equals(typeof(TrackModifierEqualizer)))
                        {
                            output.WriteStartElement("TrackModifierEqualizer");
                            // The equalizer repeats Timestamp and Duration inside its own element,
                            // but readers use the Modifier-level copies written just above.
                            output.WriteElementString("Timestamp", doubleToXmlString(modifier.Timestamp));
                            output.WriteElementString("Duration", doubleToXmlString(modifier.Duration));
                            output.WriteStartElement("Values");
                            // Exactly ten values are written, so DBValues must hold at least ten
                            // entries, and each value carries its position in an Index attribute.
                            for (int n = 0; n < 10; n++)
                            {
                                output.WriteStartElement("Value");
                                output.WriteAttributeString("Index", n.ToString());
                                output.WriteString(doubleToXmlString((modifier as TrackModifierEqualizer).DBValues[n]));
                                output.WriteEndElement();
                            }
                            output.WriteEndElement();
                            // This closes TrackModifierEqualizer after Values was closed just
                            // above, and the next end call closes the Modifier.
                            output.WriteEndElement();
                        }
                        output.WriteEndElement();
                    }
                    // This closes Modifiers, then Track.
                    output.WriteEndElement();
                    output.WriteEndElement();
                }
            }
            // This closes Tracks, then the root element.
            output.WriteEndElement();
            output.WriteEndElement();
            // Close flushes the XmlTextWriter into the StringWriter, so the text is complete
            // before ToString reads it.
            output.Close();
            return writer.ToString();
        }

        /// <summary>
        /// Uses the same layout as createXmlFromTracklist, walking rows 0 to GetRowCount() - 1 and
        /// adding each track's row number. readTrackManagerFromXml puts tracks back by that number
        /// but keeps only indexes 0 to 2.
        /// </summary>
        public static string createXmlFromTrackManager(TrackEditorManager trackmanager)
        {
            System.IO.StringWriter writer = new System.IO.StringWriter();
            XmlTextWriter output = new XmlTextWriter(writer);
            output.WriteStartElement("MusicStudio");
            output.WriteAttributeString("Version", "3");

            output.WriteStartElement("Tracks");

            for (int i = 0; i < trackmanager.GetRowCount(); i++)
            {
                ObservableCollection<Track> trackList = trackmanager.GetRow(i);
                foreach (Track track in trackList)
                {
                    if (track.TrackType != Track.TrackTypeEnum.Silent)
                    {
                        output.WriteStartElement("Track");
                        output.WriteElementString("TrackStart", doubleToXmlString(track.TrackStart));
                        output.WriteElementString("SourceStartTime", doubleToXmlString(track.SourceStartTime));
                        output.WriteElementString("SourceEndTime", doubleToXmlString(track.SourceEndTime));

                        if (track.Uri != null)
                        {
                            output.WriteElementString("Uri", track.Uri.ToString());
                        }
                        // The row number i is what readTrackManagerFromXml uses to choose the row
                        // on loading.
                        output.WriteElementString("TracksEditorRowIndex", i.ToString());

                        output.WriteStartElement("Modifiers");

                        foreach (ITrackModifier modifier in track.TrackModifier)
                        {
                            output.WriteStartElement("Modifier");
                            output.WriteElementString("Timestamp", doubleToXmlString(modifier.Timestamp));
                            output.WriteElementString("Duration", doubleToXmlString(modifier.Duration));


                            if (modifier.GetType().Equals(typeof(TrackModifierFade)))
                            {
                                output.WriteStartElement("TrackModifierFade");
                                output.WriteElementString("StartValue", doubleToXmlString((modifier as TrackModifierFade).StartValue));
                                output.WriteElementString("EndValue", doubleToXmlString((modifier as TrackModifierFade).EndValue));
                                output.WriteEndElement();
                            }


                            // Uses the same exact type check as the fade branch above.
                            if (modifier.GetType().Equals(typeof(TrackModifierEqualizer)))
                            {
                                output.WriteStartElement("TrackModifierEqualizer");
                                output.WriteElementString("Timestamp", doubleToXmlString(modifier.Timestamp));
                                output.WriteElementString("Duration", doubleToXmlString(modifier.Duration));
                                output.WriteStartElement("Values");
                                for (int n = 0; n < 10; n++)
                                {
                                    output.WriteStartElement("Value");
                                    output.WriteAttributeString("Index", n.ToString());
                                    output.WriteString(doubleToXmlString((modifier as TrackModifierEqualizer).DBValues[n]));
                                    output.WriteEndElement();
                                }
                                output.WriteEndElement();
                                output.WriteEndElement();
                            }
                            output.WriteEndElement();
                        }

                        output.WriteEndElement();
                        output.WriteEndElement();
                    }
                }
            }
            output.WriteEndElement();
            output.WriteEndElement();
            output.Close();
            return writer.ToString();
        }


        /// <summary>
        /// Erstellt eine Liste von XML-Strings wobei jeder String einen Track enthaelt.
        /// Zur Nutzung im Multithread-Kontext.
        /// </summary>
        /// <param name="trackmanager"></param>
        /// <returns></returns>
        public static List<string> createXmlListFromTrackManager(TrackEditorManager trackmanager)
        {
            // Builds one separate document per track, in row then track order. Each document gets
            // its own StringWriter and XmlTextWriter, so the strings share no writer state.
            List<string> xmlList = new List<string>();
            System.IO.StringWriter writer = null;
            XmlTextWriter output = null;

            for (int i = 0; i < trackmanager.GetRowCount(); i++)
            {
                ObservableCollection<Track> trackList = trackmanager.GetRow(i);
                foreach (Track track in trackList)
                {
                    // Fresh writers are created for each track, and the variables declared above
                    // only hold the current pair.
                    writer = new System.IO.StringWriter();
                    output = new XmlTextWriter(writer);
                    output.WriteStartElement("MusicStudio");
                    output.WriteAttributeString("Version", "3");
                    output.WriteStartElement("Tracks");
                    // A silent track still produces a document, but its Tracks element is empty.
                    // The list length therefore equals the total number of tracks in all rows.
                    if (track.TrackType != Track.TrackTypeEnum.Silent)
                    {
                        output.WriteStartElement("Track");
                        output.WriteElementString("TrackStart", doubleToXmlString(track.TrackStart));
                        output.WriteElementString("SourceStartTime", doubleToXmlString(track.SourceStartTime));
                        output.WriteElementString("SourceEndTime", doubleToXmlString(track.SourceEndTime));

                        if (track.Uri != null)
                        {
                            output.WriteElementString("Uri", track.Uri.ToString());
                        }
                        // Each document carries its track's row index, so a single string read by
                        // readTrackManagerFromXml lands in the same row.
                        output.WriteElementString("TracksEditorRowIndex", i.ToString());

                        output.WriteStartElement("Modifiers");

                        foreach (ITrackModifier modifier in track.TrackModifier)
                        {
                            output.WriteStartElement("Modifier");
                            output.WriteElementString("Timestamp", doubleToXmlString(modifier.Timestamp));
                            output.WriteElementString("Duration", doubleToXmlString(modifier.Duration));


                            if (modifier.GetType().Equals(typeof(TrackModifierFade)))
                            {
                                output.WriteStartElement("TrackModifierFade");
                                output.WriteElementString("StartValue", doubleToXmlString((modifier as TrackModifierFade).StartValue));
                                output.WriteElementString("EndValue", doubleToXmlString((modifier as TrackModifierFade).EndValue));
                                output.WriteEndElement();
                            }


                            if (modifier.GetType().Equals(typeof(TrackModifierEqualizer)))
                            {
                                output.WriteStartElement("TrackModifierEqualizer");
                                output.WriteElementString("Timestamp", doubleToXmlString(modifier.Timestamp));
                                output.WriteElementString("Duration", doubleToXmlString(modifier.Duration));
                                output.WriteStartElement("Values");
                                for (int n = 0; n < 10; n++)
                                {
                                    output.WriteStartElement("Value");
                                    output.WriteAttributeString("Index", n.ToString());
                                    output.WriteString(doubleToXmlString((modifier as TrackModifierEqualizer).DBValues[n]));
                                    output.WriteEndElement();
                                }
                                output.WriteEndElement();
                                output.WriteEndElement();
                            }
                            output.WriteEndElement();
                        }

                        output.WriteEndElement();
                        output.WriteEndElement();

                    }

                    output.WriteEndElement();
                    output.WriteEndElement();
                    output.Close();
                    // Close flushes the writer before the text is taken and added to the list.
                    xmlList.Add(writer.ToString());
                }
            }
            return xmlList;
        }
        #endregion


        #region XMLHelpers
        /// <summary>
        /// Searches all descendants, not only direct children, and returns the first match in
        /// document order, or null when there is none.
        /// </summary>
        private static XmlElement getElementByTagName(XmlElement parent, string sTagName)
        {
            XmlNodeList nodeList = parent.GetElementsByTagName(sTagName);
            if (nodeList.Count == 0)
            {
                return null;
            }
            return (XmlElement)nodeList[0];
        }

        /// <summary>
        /// Returns the concatenated text of the element and its descendants, or the default when no
        /// such element exists. An element that exists but is empty gives an empty string, not the
        /// default.
        /// </summary>
        private static string getStringValue(XmlElement parent, string sElementName, string sDefault)
        {
            XmlElement element = getElementByTagName(parent, sElementName);
            if (element != null)
            {
                return element.InnerText;
            }
            return sDefault;

        }

        private static double getDoubleValue(XmlElement parent, string sElementName, double fDefault)
        {
            // A missing element becomes an empty string, which fails to parse and so yields
            // fDefault.
            return getDoubleValue(getStringValue(parent, sElementName, ""), fDefault);
        }

        private static double getDoubleValue(string value, double fDefault)
        {
            // Turns the dot used in files back into the current culture's separator, because
            // TryParse parses with the current culture. Example: with a comma separator, 1.50
            // becomes 1,50 and parses to 1.5, while unparsable text gives fDefault.
            string sValue = value.Replace(".", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
            double fValue;
            if (double.TryParse(sValue, out fValue))
            {
                return fValue;
            }
            return fDefault;
        }

        private static int getIntValue(XmlElement parent, string sElementName, int fDefault)
        {
            // A missing element falls back to the default's own text, which parses back to the
            // default. Present but non-integer text also gives the default.
            string sInt = getStringValue(parent, sElementName, fDefault.ToString());
            int nValue;
            if (int.TryParse(sInt, out nValue))
            {
                return nValue;
            }
            return fDefault;
        }

        private static int getIntAttribute(XmlElement parent, string sElementName, int fDefault)
        {
            // GetAttribute returns an empty string for an absent attribute, so a missing Version
            // or Index gives the default.
            string sInt = parent.GetAttribute(sElementName);
            int nValue;
            if (int.TryParse(sInt, out nValue))
            {
                return nValue;
            }
            return fDefault;
        }

        #endregion

        
    }
}
