/*
 * Builds track file names from a format string by substituting %NAME% placeholders with values
 * from a MusicTrack, the tag capabilities of its file, the selected codec and fallback texts.
 * ReplaceTrackValuesInFormatString does the substitution in a fixed order. Midway,
 * checkFormatString drops empty "%%" pairs, and replacePlaceholder fills each single placeholder.
 * It then cleans the text with the Utils and Peru.System helpers. Generate(track, format) splits
 * that result into folder segments and cleans each one as a file name. Generate(folder, filename)
 * places a name inside a target folder and adds "(1)", "(2)" and so on until no such file exists.
 */
#region USING_DIRECTIVES

using System;
using MusicStudio.Interop;
using Ash_Inet;
using MusicStudio.Interfaces;
using System.Text.RegularExpressions;
using Ash_Lang2.Interop;
using MusicStudio.Interop.Classes;

using Common.Logging;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

using Exceptions = MusicStudio.Interop.Exceptions;

#endregion




namespace MusicStudio.Classes
{
	///<summary>
	/// This class generates the new filenames of tracks.
	/// It replaces the placeholders found in a format string by
	/// real values and returns the result. Placeholders
	/// in format string textes are:
	/// %ARTIST%
	/// %ALBUMARTIST%
	/// %ALBUM%
	/// %TRACK%
	/// %TITLE%
	/// %TITLE_OR_FILENAME%
	/// %YEAR%
	/// %GENRE%
	/// %FILENAME%
	/// %FORMAT%
	/// %TARGETFILENAME%
	/// </summary>
	public static class FilenameGenerator
	{
        /// <summary>
        /// Used by the catch blocks of ReplaceTrackValuesInFormatString, which log failures and
        /// carry on instead of rethrowing.
        /// </summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// This method replaces the placeholders (e.g. %Album%) in 
        /// a format string by real values taken from a track.
        /// </summary>
        public static string ReplaceTrackValuesInFormatString(MusicTrack track, String format, bool bReplaceSlashes = false)
        {
			// Replace all placeholders with the values of this track
            string sFormat = format;
            // The value for %FILENAME% is the name without extension of SourceURI when that is set
            // and not empty, otherwise track.Filename, otherwise an empty string.
            string sFilename = "";

            if (track.SourceURI != null && !track.SourceURI.IsEmpty)
            {
                sFilename = Peru.Pathes.GetFileNameWithoutExtension(track.SourceURI);
            }
            else
            if (track.Filename != null)
            {
                sFilename = track.Filename;
            }

            // This runs before %TITLE% and %FILENAME% are replaced, so the placeholder it turns
            // into is filled by the steps below. A title that is null or of length 0 picks the
            // file name.
            if (sFormat.Contains("%TITLE_OR_FILENAME%"))
            {
                if (track.Title == null || track.Title.Length < 1)
                {
                    sFormat = sFormat.Replace("%TITLE_OR_FILENAME%", "%FILENAME%");
                }
                else
                {
                    sFormat = sFormat.Replace("%TITLE_OR_FILENAME%", "%TITLE%");
                }
            }


            // An empty sFilename is also its own default, so %FILENAME% then simply vanishes,
            // while an empty target file name becomes "---".
            sFormat = replacePlaceholder(sFormat, "%FILENAME%", sFilename, sFilename, bReplaceSlashes);
            sFormat = replacePlaceholder( sFormat, "%TARGETFILENAME%", track.TargetFilename, "---", bReplaceSlashes);

            // This runs after the two file name placeholders are filled, so a "%%" inside those
            // values is removed too, e.g. a file name "a%%b" ends up as "ab".
            sFormat = checkFormatString(sFormat);

            // The tag is only asked which fields its file type can hold. That decides whether a
            // missing value becomes the Lang._ text for that key or an empty string. The tag is
            // disposed at the end of the block.
            using (MusicStudio.Classes.TrackFileTag tag = new MusicStudio.Classes.TrackFileTag(track, track.SourceURI))
            {
                // If any step here throws, the exception is logged. The placeholders not yet
                // reached (in order: track, title, album, album artist, genre, year) stay as
                // literal text in the result.
                try
                {
                    string sUnknownText = string.Empty;

                    if (tag.canHave(MusicStudio.Interop.Classes.FileTag.Caps.TrackNo))
                    {
                        sUnknownText = Ash_Lang2.Interop.Lang._("MusicStudio.FilenameGenerator.UnknownTrack", "Unknown Track number");
                    }
                    else
                    {
                        sUnknownText = "";
                    }
                    sFormat = FilenameGenerator.replacePlaceholder(sFormat, "%TRACK%", track.TrackNumber, sUnknownText, bReplaceSlashes);

                    if (tag.canHave(MusicStudio.Interop.Classes.FileTag.Caps.Title))
                    {
                        sUnknownText = Ash_Lang2.Interop.Lang._("MusicStudio.FilenameGenerator.UnknownTitle", "Unknown title");
                    }
                    else
                    {
                        sUnknownText = "";
                    }
                    sFormat = FilenameGenerator.replacePlaceholder(sFormat, "%TITLE%", track.Title, sUnknownText, bReplaceSlashes);

                    if (tag.canHave(MusicStudio.Interop.Classes.FileTag.Caps.Album))
                    {
                        sUnknownText = Ash_Lang2.Interop.Lang._("MusicStudio.FilenameGenerator.UnknownAlbum", "Unknown album");
                    }
                    else
                    {
                        sUnknownText = "";
                    }
                    sFormat = FilenameGenerator.replacePlaceholder(sFormat, "%ALBUM%", track.Album, sUnknownText, bReplaceSlashes);

                    if (tag.canHave(MusicStudio.Interop.Classes.FileTag.Caps.AlbumArtist))
                    {
                        sUnknownText = Ash_Lang2.Interop.Lang._("MusicStudio.FilenameGenerator.UnknownAlbumArtist", "Unknown album artist");
                    }
                    else
                    {
                        sUnknownText = "";
                    }
                    sFormat = FilenameGenerator.replacePlaceholder(sFormat, "%ALBUMARTIST%", track.AlbumArtist, sUnknownText, bReplaceSlashes);

                    if (tag.canHave(MusicStudio.Interop.Classes.FileTag.Caps.Genre))
                    {
                        sUnknownText = Ash_Lang2.Interop.Lang._("MusicStudio.FilenameGenerator.UnknownGenre", "Unknown genre");
                    }
                    else
                    {
                        sUnknownText = "";
                    }
                    sFormat = FilenameGenerator.replacePlaceholder(sFormat, "%GENRE%", track.Genre, sUnknownText, bReplaceSlashes);

                    if (tag.canHave(MusicStudio.Interop.Classes.FileTag.Caps.Year))
                    {
                        sUnknownText = Ash_Lang2.Interop.Lang._("MusicStudio.FilenameGenerator.UnknownYear", "Unknown year");
                    } 
                    else {
                        sUnknownText = "";
                    }
                    sFormat = FilenameGenerator.replacePlaceholder(sFormat, "%YEAR%", track.Year, sUnknownText, bReplaceSlashes);
                }
                catch ( MusicStudio.Interop.Exceptions.FileTagException ex ) 
                {
                    log.Exception(ex);
                }
                catch (System.Exception ex) 
                {
                    log.Exception(ex);
                }
            }

            // Artist takes precedence and AlbumArtist is only the fallback: Artist "" with
            // AlbumArtist "Various" gives "Various". If both are empty, the Unknown artist text is
            // used.
            string artist = "";
            if (track.AlbumArtist != null && track.AlbumArtist.Length > 0)
            {
                artist = track.AlbumArtist;
            }
            if (track.Artist != null && track.Artist.Length > 0)
            {
                artist = track.Artist;
            }
			sFormat = FilenameGenerator.replacePlaceholder( sFormat, "%ARTIST%", artist, Ash_Lang2.Interop.Lang._("MusicStudio.FilenameGenerator.UnknownArtist", "Unknown artist"), bReplaceSlashes );
            string codecName = "";
            {
                // With no project of type ISelectedCodec, or one without a codec, codecName stays
                // empty and %FORMAT% gets the Unknown Format text.
                MusicStudio.Interfaces.ISelectedCodec psp = AppInfo.GetProjectAs<MusicStudio.Interfaces.ISelectedCodec>();
                if (psp != null)
                {
                    if (psp.Codec != null)
                        codecName = psp.Codec.Name;
                }
                // After this last placeholder, any "%" followed by two uppercase hex digits gets a
                // space inserted, so "100%FF" becomes "100% FF" and no longer has the form of a
                // percent escape. Lowercase "%ff" does not match and is kept.
                sFormat = FilenameGenerator.replacePlaceholder(sFormat, "%FORMAT%", codecName, Ash_Lang2.Interop.Lang._("MusicStudio.FilenameGenerator.UnknownFormat", "Unknown Format"), bReplaceSlashes);
                // No Illegal characters? Espacially %[A-F0-9]{2,2}!!!
                sFormat = Regex.Replace(sFormat, "%([0-9A-F][0-9A-F])", "% $1");
                sFormat = Utils.StripControlCharacters(sFormat);
                sFormat = Peru.System.FixInvalidCharsInPath(sFormat, "/", false);
                return sFormat;
            }
		} // Replace placeholders with values

        /// <summary>
        /// Removes every empty "%%" pair and keeps all other text. Text from an opening "%" up to
        /// the closing one is collected in sCommand. Outside a pair, each character is copied at
        /// once and sCommand is cleared. Example: "A%%B%TITLE%" becomes "AB%TITLE%". An unclosed
        /// "%" stays in sCommand and is appended at the end.
        /// </summary>
        private static string checkFormatString(string format)
        {
            string newFormat = "";
            string sCommand = "";
            bool bCommand = false;
            for (int i = 0; i < format.Length; i++)
            {
                char c = format[i];

                sCommand += c;

                if (c.Equals('%') && !bCommand)
                {
                    bCommand = true;
                }
                else
                    if (c.Equals('%') && bCommand != false)
                    {
                        bCommand = false;

                        // A closed pair of length 2 can only be "%%" and is dropped. "%X%" has
                        // length 3 and is kept.
                        if (sCommand.Length > 2)
                        {
                            newFormat = newFormat + sCommand;
                        }
                        sCommand = "";
                    }
                    else
                        if (!c.Equals('%') && !bCommand)
                        {
                            newFormat = newFormat + c;
                            sCommand = "";
                        }
            }

            // A trailing "%" that is never closed is copied with the text behind it, so "abc%de"
            // stays "abc%de".
            return newFormat + sCommand;
        }

        /// <summary>
        /// Replaces the filename generator placeholders in the format string.
        /// </summary>
        /// <param name="track">The track for the values.</param>
        /// <param name="format">The format string to replace the placeholders with.</param>
        /// <returns>The resulting filename string.</returns>
        public static string Generate(MusicTrack track, string format)
        {
            // Slashes inside values become "-", so only slashes written in the format string
            // separate folders. Format "%ARTIST%/%TITLE%" with artist "AC/DC" and title "Thunder"
            // gives "AC-DC\Thunder".
            string inputString = ReplaceTrackValuesInFormatString(track, format, true);

            // Both separators become "\" before splitting. Segments that are empty or whitespace
            // only are dropped, so "/a//b/" joins to "a\b".
            string[] FullStr = inputString.Replace("/", "\\").Split('\\');
            inputString = "";
            foreach (string SubStr in FullStr)
            {
                if (!string.IsNullOrWhiteSpace(SubStr))
                {
                    string CheckStr = SubStr;
                    // In design mode segments are kept unchanged; otherwise each is cleaned as a
                    // file name with "" as the replacement argument.
                    if (!AppInfo.IsDesignMode)
                    {
                        CheckStr = Peru.System.FixInvalidCharsInFilename(SubStr, "");
                    }
                    if (inputString != "")
                        inputString = inputString + "\\";
                    inputString = inputString + CheckStr;
                }
            }
            return inputString;
        }

        /// <summary>
        /// Replaces every occurrence of placeholder with value, or with defaultText when value is
        /// null or empty. With bReplaceSlashes, "\" and "/" in the value become "-"; defaultText is
        /// inserted unchanged.
        /// </summary>
        private static string replacePlaceholder(string inputText, string placeholder, string value, string defaultText, bool bReplaceSlashes)
        { 
            string sValue = value; 

			if( bReplaceSlashes )
			{
				if( sValue != null )
				{
					sValue = sValue.Replace( "\\", "-" );
					sValue = sValue.Replace( "/", "-" );
				}
			}

            if (sValue != null && sValue.Length > 0)
                return inputText.Replace(placeholder, sValue);
            else
                return inputText.Replace(placeholder, defaultText);
        }


        ///<summary>
        /// Generates a unique filename.
        ///</summary>
        ///<param name="targetFolderUri"></param>
        ///<param name="filename"></param>
        ///<returns></returns>
        ///<exception cref="Exception">Thrown if no target folder given or given filename is not valid.</exception>
        public static Peru.Uri Generate(Peru.Uri targetFolderUri, string filename, bool bEnsureNotExisting = true)
        {
            // Every exception here is rethrown wrapped in a new Exception whose message names
            // filename, with the original as the inner exception. That includes the two thrown for
            // a missing or non-folder target.
            try
            {
                if (targetFolderUri == null)
                {
                    throw new Exception(string.Format("Missing target folder for '{0}'", filename));
                }

                if (!targetFolderUri.IsFolder)
                {
                    throw new Exception(string.Format("Failed to create filename for folder '{0}'", Utils.PeruUriToString(targetFolderUri)));
                }

                Peru.Uri fileUri = Utils.getRelativePeruUriFromString(filename, false);

                Peru.Uri rootFolder = null;
                // An absolute filename is made relative to its own parent folder, which then
                // serves as the source root. A relative name is converted with the target folder
                // as both source and destination.
                if (!fileUri.IsRelative)
                {
                    rootFolder = fileUri.ParentFolderURI;
                    fileUri.MakeRelative(rootFolder);
                }

                string fileext = fileUri.FileExtension;

                string filenamestr = fileUri.ToString();

                Peru.Uri res = Peru.System.ConvertUriFromSourceToDestinationFolder(fileUri, rootFolder != null ? rootFolder : targetFolderUri, targetFolderUri);

                // Each retry builds its name from the unchanged filenamestr, so counters do not
                // pile up: with extension ".mp3", "song.mp3" is tried as "song(1).mp3", then
                // "song(2).mp3". The previous fileUri and res are disposed before being replaced.
                if (bEnsureNotExisting && res != null)
                {
                    int i = 1;
                    while (Peru.System.FileExists(res))
                    {
                        fileUri.Dispose();
                        fileUri = new Peru.Uri(filenamestr.Replace(fileext, "(" + i.ToString() + ")" + fileext));
                        res.Dispose();
                        res = Peru.System.ConvertUriFromSourceToDestinationFolder(fileUri, rootFolder != null ? rootFolder : targetFolderUri, targetFolderUri);
                        i++;
                    }
                }
                // The helper URIs are disposed here, but res is not, so the caller owns it. A null
                // result from the conversion is returned as null.
                if (rootFolder != null)
                {
                    rootFolder.Dispose();
                }
                fileUri.Dispose();
                return res;
            }
            catch (Exception ex)
            {
                string msg = string.Format("Failed to create filename from '{0}'", filename);
                throw new System.Exception(msg, ex);
            }

        }
    }
}
