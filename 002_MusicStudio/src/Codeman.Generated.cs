using System;
namespace MusicStudio
{
	/// <summary>
	/// Codeman
	/// </summary>
	public static class Codeman
	{
		/// <summary>
		/// VersionStates
		/// </summary>
		public enum VersionStates
		{
			/// <summary>
			/// Members are declared from least to most mature, so ordinal comparisons such as
			/// VersionState &gt;= VersionStates.Release follow this order.
			/// </summary>
			Unstable,
			Alpha,
			Beta,
			/// <summary>
			/// Three numbered release candidate stages sit between Beta and Release in that
			/// ordering.
			/// </summary>
			RC1,
			RC2,
			RC3,
			Release,
			Stable
		}
		/// <summary>
		/// Current release stage of the build; because it is a plain static field, code that reads
		/// it sees whatever value was last assigned.
		/// </summary>
		public static VersionStates VersionState = VersionStates.Stable;

        /// <summary>
        /// The product number appears again in parentheses at the end of VersionLong and
        /// DisplayVersionLong, so those three values must be changed together.
        /// </summary>
        public static string ProductNumber = "1130";
        public static string ObjectName = "MusicStudio2016";
        public static string ModuleName = "MusicStudio";
		public static string VersionShort = "6.1.0";
		public static string VersionLong = "6.1.0.11 (1130)";
		/// <summary>
		/// UpdateVersionShort and the display versions currently hold the same text as the build
		/// versions, but they are separate fields and can be set to different values.
		/// </summary>
		public static string UpdateVersionShort = "6.1.0";
        /// <summary>
        /// Short Display Version
        /// </summary>
        public static string DisplayVersionShort = "6.1.0";
        /// <summary>
        /// Long Display Version
        /// </summary>
        public static string DisplayVersionLong = "6.1.0.11 (1130)";

        /// <summary>
        /// The registry path begins with the Software segment; the NoSoftware variant below holds
        /// the same path with only that first segment removed.
        /// </summary>
        public static string WindowsRegistryKey = @"Software\Pelmerel\Pelmerel Music Studio 2016";
        public static string WindowsRegistryKeyNoSoftware = @"Pelmerel\Pelmerel Music Studio 2016";
        public static string ApplicationName = "Pelmerel Music Studio 2016";
        /// <summary>
        /// The same text as ApplicationName with the spaces removed.
        /// </summary>
        public static string ApplicationNameNoSpace = "PelmerelMusicStudio2016";
        public static string ApplicationCompany = "Pelmerel";
        public static string ApplicationCopyright = "Copyright (C) 2008-2016 Pelmerel Technology GmbH Co. KG";

		/// <summary>
		/// Feature identifiers are dotted strings that share one module prefix; an entry for a
		/// specific format appends the format to its project identifier, for example the rip
		/// project identifier plus .MP3.
		/// </summary>
		public static class Features
		{
            /// <summary>
            /// The rip project identifier is the parent of the five format entries that follow, one
            /// each for MP3, WMA, WAV, OGG and FLAC.
            /// </summary>
            public static string MUSICSTUDIO_PROJECTS_RIPAUDIOCD = "MusicStudio.Projects.RipAudioCD";
            public static string MUSICSTUDIO_PROJECTS_RIPAUDIOCD_MP3 = "MusicStudio.Projects.RipAudioCD.MP3";
            public static string MUSICSTUDIO_PROJECTS_RIPAUDIOCD_WMA = "MusicStudio.Projects.RipAudioCD.WMA";
            public static string MUSICSTUDIO_PROJECTS_RIPAUDIOCD_WAV = "MusicStudio.Projects.RipAudioCD.WAV";
            public static string MUSICSTUDIO_PROJECTS_RIPAUDIOCD_OGG = "MusicStudio.Projects.RipAudioCD.OGG";
            public static string MUSICSTUDIO_PROJECTS_RIPAUDIOCD_FLAC = "MusicStudio.Projects.RipAudioCD.FLAC";
            public static string MUSICSTUDIO_PROJECTS_BURNAUDIOCD = "MusicStudio.Projects.BurnAudioCD";
            public static string MUSICSTUDIO_PROJECTS_BURNMP3DISC = "MusicStudio.Projects.BurnMP3Disc";
            public static string MUSICSTUDIO_PROJECTS_BURNWMADISC = "MusicStudio.Projects.BurnWMADisc";
            public static string MUSICSTUDIO_PROJECTS_BURNMIXEDFORMATDISC = "MusicStudio.Projects.BurnMixedFormatDisc";
            public static string MUSICSTUDIO_PROJECTS_ORGANIZE = "MusicStudio.Projects.Organize";
            public static string MUSICSTUDIO_PROJECTS_CONVERTAUDIO = "MusicStudio.Projects.ConvertAudio";
            public static string MUSICSTUDIO_PROJECTS_CONVERTAUDIO_MP3 = "MusicStudio.Projects.ConvertAudio.MP3";
            public static string MUSICSTUDIO_PROJECTS_CONVERTAUDIO_WMA = "MusicStudio.Projects.ConvertAudio.WMA";
            public static string MUSICSTUDIO_PROJECTS_CONVERTAUDIO_WAV = "MusicStudio.Projects.ConvertAudio.WAV";
            public static string MUSICSTUDIO_PROJECTS_CONVERTAUDIO_OGG = "MusicStudio.Projects.ConvertAudio.OGG";
            public static string MUSICSTUDIO_PROJECTS_CONVERTAUDIO_FLAC = "MusicStudio.Projects.ConvertAudio.FLAC";
            public static string MUSICSTUDIO_PROJECTS_EDITTRACKS = "MusicStudio.Projects.EditTracks";
            public static string MUSICSTUDIO_PROJECTS_EDITFILETAGS = "MusicStudio.Projects.EditFileTags";
            public static string MUSICSTUDIO_PROJECTS_NORMALIZE = "MusicStudio.Projects.Normalize";
            public static string MUSICSTUDIO_PROJECTS_RECORD = "MusicStudio.Projects.Record";
            public static string MUSICSTUDIO_PROJECTS_RECORD_MP3 = "MusicStudio.Projects.Record.MP3";
            public static string MUSICSTUDIO_PROJECTS_RECORD_WMA = "MusicStudio.Projects.Record.WMA";
            public static string MUSICSTUDIO_PROJECTS_RECORD_WAV = "MusicStudio.Projects.Record.WAV";
            public static string MUSICSTUDIO_PROJECTS_RECORD_OGG = "MusicStudio.Projects.Record.OGG";
            public static string MUSICSTUDIO_PROJECTS_RECORD_FLAC = "MusicStudio.Projects.Record.FLAC";
            public static string MUSICSTUDIO_PROJECTS_COVEREDITOR = "MusicStudio.Projects.CoverEditor";
            public static string MUSICSTUDIO_PROJECTS_TRACKMIXER = "MusicStudio.Projects.TrackMixer";
            public static string MUSICSTUDIO_PROJECTS_VIDEO2MUSIC = "MusicStudio.Projects.Video2Music";
            public static string MUSICSTUDIO_PROJECTS_VIDEO2MUSIC_MP3 = "MusicStudio.Projects.Video2Music.MP3";
            public static string MUSICSTUDIO_PROJECTS_VIDEO2MUSIC_WMA = "MusicStudio.Projects.Video2Music.WMA";
            public static string MUSICSTUDIO_PROJECTS_VIDEO2MUSIC_WAV = "MusicStudio.Projects.Video2Music.WAV";
            public static string MUSICSTUDIO_PROJECTS_VIDEO2MUSIC_OGG = "MusicStudio.Projects.Video2Music.OGG";
            public static string MUSICSTUDIO_PROJECTS_VIDEO2MUSIC_FLAC = "MusicStudio.Projects.Video2Music.FLAC";
            public static string MUSICSTUDIO_PROJECTS_COPYAUDIOCD = "MusicStudio.Projects.CopyAudioCD";
            public static string MUSICSTUDIO_PROJECTS_ANALYZEAUDIOFILES = "MusicStudio.Projects.AnalyzeAudioFiles";
            /// <summary>
            /// These last two entries use a Feature segment instead of Projects, which sets them
            /// apart from the project identifiers above.
            /// </summary>
            public static string MUSICSTUDIO_FEATURE_USERDEFINEDGENREADDED = "MusicStudio.Feature.UserDefinedGenreAdded";
            public static string MUSICSTUDIO_FEATURE_USERDEFINEDGENREREMOVED = "MusicStudio.Feature.UserDefinedGenreRemoved";
		}
	}
}
