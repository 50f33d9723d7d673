/*
 * Holds fixed strings and numbers shared across the app: help topic IDs, names for settings kept
 * in the value store, and two cover size limits. Some settings names are templates with
 * %PROJECTID%, %CODECID% and %SETTING% placeholders that callers fill by string replacement. The
 * codec classes replace %SETTING% with one of the codec setting names to get one key per value.
 * The rest are fixed names with no placeholders, so a single value is kept for each.
 */
namespace MusicStudio
{
    /// <summary>
    /// Every member is static, so the public constructor is not needed to read them.
    /// </summary>
    class Constants
    {
        public Constants()
        {
        }

        /// <summary>
        /// Extension for the app's temporary files, given without a leading dot.
        /// </summary>
        public static readonly string MusicStudioTempExtension = "mstemp";

        // Help Pages

        public static readonly string HelpTopic_BurnSelectionPage = "musicstudio_burnselectionpage";
        /// <summary>
        /// Help topic IDs, one per page or dialog; each is a lowercase "musicstudio_" prefix plus
        /// the page name.
        /// </summary>
        public static readonly string HelpTopic_EditTracksPage = "musicstudio_edittrackspage";
        public static readonly string HelpTopic_ModifyPage = "musicstudio_modifypage";
        public static readonly string HelpTopic_OutputSelectionPage = "musicstudio_outputselectionpage";
        public static readonly string HelpTopic_OutputPage = "musicstudio_outputfilepage";
        public static readonly string HelpTopic_OutputFilePage = "musicstudio_newoutputfilepage";
        public static readonly string HelpTopic_OutputFolderPage = "musicstudio_outputfolderpage";
        public static readonly string HelpTopic_ProgressPage = "musicstudio_progresspage";
        public static readonly string HelpTopic_SelectAudioInputDevicePage = "musicstudio_selectaudioinputdevicepage";
        public static readonly string HelpTopic_RecordPage = "musicstudio_recordpage";
        public static readonly string HelpTopic_ResultPage = "musicstudio_resultpage";
        public static readonly string HelpTopic_SelectFilesPage = "musicstudio_selectfilespage";
        public static readonly string HelpTopic_CodecPage = "musicstudio_codecpage";
        public static readonly string HelpTopic_DriveSelectionPage = "musicstudio_driveselectionpage";
        public static readonly string HelpTopic_MainMenuPage = "musicstudio_mainmenupage";
        public static readonly string HelpTopic_RipAudioCDPage = "musicstudio_ripaudiocdpage";
        public static readonly string HelpTopic_AnalyzeFilesPage = "musicstudio_analyzefilespage";
        public static readonly string HelpTopic_PlaylistFormatPage = "musicstudio_playlistformatpage";
        public static readonly string HelpTopic_CutRoomEditorPage = "musicstudio_cutroomeditorpage";
        public static readonly string HelpTopic_ServiceMenuPage = "musicstudio_servicemenupage";
        public static readonly string HelpTopic_EqualizerDialog = "musicstudio_equalizerdialog";

        /// <summary>
        /// Key for the selected UI language.
        /// </summary>
        public static readonly string Registry_LanguageId = "langID";

        // Pages

        public static readonly string Registry_Pages_Editor_EditTracks_SaveProjectPath = "pages.editor.edittracks.saveprojectpath";
        /// <summary>
        /// Dotted keys for the last folders used when saving a project or opening a file on the
        /// edit tracks page.
        /// </summary>
        public static readonly string Registry_Pages_Editor_EditTracks_OpenFilePath = "pages.editor.edittracks.openfilepath";

        // Window

        public static readonly string Registry_MainWindowX = "MainWindowX";
        /// <summary>
        /// Window position, size and maximized state; these keys carry no project placeholder.
        /// </summary>
        public static readonly string Registry_MainWindowY = "MainWindowY";
        public static readonly string Registry_MainWindowHeight = "MainWindowHeight";
        public static readonly string Registry_MainWindowWidth = "MainWindowWidth";
        public static readonly string Registry_MainWindowMaximized = "MainWindowMaximized";

        // Cut Room Editor 

        public static readonly string Registry_CutRoom_AutoCutLength = "AutoCutLength";
        /// <summary>
        /// Settings keys for the cut room editor's automatic cutting: a length and a volume level.
        /// </summary>
        public static readonly string Registry_CutRoom_AutoCutVolLevel = "AutoCutVolLevel";

        // Codecs

        public static readonly string Registry_Codec_Settings = "%PROJECTID%.codecs.%CODECID%.%SETTING%";
        /// <summary>
        /// Setting names that replace %SETTING%. For example, if %PROJECTID% and %CODECID% in
        /// Registry_Codec_Settings are filled with "p1" and "wav", SampleRate gives
        /// "p1.codecs.wav.SampleRate".
        /// </summary>
        public static readonly string Registry_Codec_Setting_Channels = "Channels";
        public static readonly string Registry_Codec_Setting_KBitRateNominal = "KBitRateNominal";
        public static readonly string Registry_Codec_Setting_SampleRate = "SampleRate";
        public static readonly string Registry_Codec_Setting_BytesPerSample = "BytesPerSample";
        public static readonly string Registry_Codec_Setting_AudioQuality = "AudioQuality";

        // Output

        public static readonly string Registry_Output_Settings = "%PROJECTID%.output.%SETTING%";
        /// <summary>
        /// Setting names for the output template, filled in the same way as the codec settings but
        /// with no codec part.
        /// </summary>
        public static readonly string Registry_Output_Setting_Format = "FileFormat";
        public static readonly string Registry_Output_Setting_Filename = "Filename";
        public static readonly string Registry_Output_Setting_CustomFormat = "CustomFormat";
        public static readonly string Registry_Output_Setting_CustomFolder = "CustomFolder";
        public static readonly string Registry_Output_Setting_CustomFolderUsed = "CustomFolderUsed";
        public static readonly string Registry_Output_Setting_Path = "Path";
        public static readonly string Registry_Output_Setting_CreateSubfolder = "CreateSubfolder";

        // Drive

        public static readonly string Registry_Drive_Settings = "%PROJECTID%.drive.%SETTING%";
        /// <summary>
        /// Setting name for the chosen drive, used with Registry_Drive_Settings.
        /// </summary>
        public static readonly string Registry_Drive_Setting_Selected = "Selected";

        /// <summary>
        /// A complete key with no placeholder, so unlike the values under Registry_Drive_Settings
        /// it is not kept per project.
        /// </summary>
        public static readonly string Registry_Drive_Setting_ExtendedSearch = "drive.ExtendedSearch";

        // Audio

        public static readonly string Registry_Audio_Splitter_AutoCut = "AutoCut";

        // Cover

        public static readonly int MAX_TAG_LOADED_COVER_SIZE = 128;
        /// <summary>
        /// Integer size limits for cover images; covers loaded from tags get the smaller limit
        /// (128) and covers loaded online get the larger one (256).
        /// </summary>
        public static readonly int MAX_ONLINE_LOADED_COVER_SIZE = 256;

    }
}
