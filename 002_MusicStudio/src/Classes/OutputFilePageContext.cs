/*
 * Backs the output file naming page with data it reads from a project passed to SetProject. It
 * reads the naming pattern through IOutputFormat and the track list through IMusicTracks, and
 * yields null or does nothing when the project lacks either interface. In the designer it returns
 * fixed sample values instead. Keystrokes in the custom pattern box go through
 * UpdateCustomOutputFormatWhileTyping, which regenerates every track's TargetFilename and pokes
 * each track's ItSelf binding so the preview redraws. The custom pattern is persisted in
 * AppInfo.ValueStore under a key built from a caller-supplied base id.
 */
namespace MusicStudio.Classes {
    using MusicStudio.Interfaces;
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;

    class OutputFilePageContext : BaseBindingItem {
        private IProject m_project;
        private MusicTrack m_currentTrack;

        private string m_sCustomOutputFormat = "";
        private string m_sTrackListViewStyleName = "Output";

        public OutputFilePageContext() {
        }

        /// <summary>
        /// Passing the current project again does nothing. SelectedTrack is kept as it is across a
        /// project change.
        /// </summary>
        public void SetProject(IProject project) {
            if (project == m_project) { return; }
            m_project = project;
            this.OnPropertyChanged("OutputFileFormat");
            this.OnPropertyChanged("Tracks");
            this.OnPropertyChanged("TrackListViewItemStyle");
        }

        /// <summary>
        /// Only names of public properties found by reflection on the runtime type are raised.
        /// GetProperty throws for a null name or an ambiguous match, and the catch swallows those
        /// cases.
        /// </summary>
        public void TriggerUpdateForProperty(string sPropertyName) {
            try {
                if (this.GetType().GetProperty(sPropertyName) != null) {
                    this.OnPropertyChanged(sPropertyName);
                }
            } catch (Exception) {
                // ignore
            }
        }

        public string OutputFileFormat {
            get {
                if (BaseBindingItem.IsInDesignMode) {
                    return "%TRACK%.) %ARTIST% - %TITLE% (%YEAR%)";
                }
                // When the project does not implement IOutputFormat, the getter returns null and
                // the setter returns without raising a change.
                IOutputFormat fnf = m_project as IOutputFormat;
                if (fnf == null) { return null; }
                return fnf.OutputFileFormat;
            }
            set {
                IOutputFormat fnf = m_project as IOutputFormat;
                if (fnf == null) { return; }
                fnf.OutputFileFormat = value;
                this.OnPropertyChanged("OutputFileFormat");
            }
        }

        /// <summary>
        /// This is an in-between value, which gets set on every typing action
        /// inside the textarea-box.
        /// </summary>
        public string CustomOutputFormat {
            // The setter ignores an equal value, so no change event is raised for it.
            get {
                if (BaseBindingItem.IsInDesignMode) {
                    return "%TRACK%.) %ARTIST% - %TITLE% (%YEAR%)";
                }
                return m_sCustomOutputFormat;
            } set {
                if (m_sCustomOutputFormat == value) { return; }
                m_sCustomOutputFormat = value;
                this.OnPropertyChanged("CustomOutputFormat");
            }
        }

        /// <summary>
        /// Unlike the CustomOutputFormat setter, this raises no CustomOutputFormat change, but it
        /// does rename every track. An unchanged string skips both steps.
        /// </summary>
        public void UpdateCustomOutputFormatWhileTyping(string newValue) {
            if (m_sCustomOutputFormat == newValue) { return; }
            m_sCustomOutputFormat = newValue;
            this.UpdateFormatToTracks(newValue);
        }

        /// <summary>
        /// The key replaces "%SETTING%" in baseId with the custom-format constant. For example,
        /// "Output.%SETTING%" becomes "Output." followed by that constant. The value is assigned
        /// through the setter, so the pattern box is notified.
        /// </summary>
        public void LoadCustomOutputFormat(string baseId) {
            this.CustomOutputFormat = AppInfo.ValueStore.LoadString(baseId.Replace("%SETTING%", Constants.Registry_Output_Setting_CustomFormat), "%ARTIST% - %TITLE%");
        }

        /// <summary>
        /// Uses the same key scheme as LoadCustomOutputFormat and writes an empty string when the
        /// pattern is null.
        /// </summary>
        public void StoreCustomOutputFormat(string baseId) {
            AppInfo.ValueStore.StoreString(baseId.Replace("%SETTING%", Constants.Registry_Output_Setting_CustomFormat), this.m_sCustomOutputFormat ?? "");
        }

        /// <summary>
        /// In the designer, a new list of three sample tracks is built on every read. Otherwise
        /// this returns the project's own collection, or null when the project is not an
        /// IMusicTracks.
        /// </summary>
        public ObservableCollection<MusicTrack> Tracks {
            get {
                if (BaseBindingItem.IsInDesignMode) {
                    var list = new ObservableCollection<MusicTrack>();
                    MusicTrack track = new MusicTrack();
                    track.Title = "Track Title 1";
                    track.Album = "Album 1";
                    track.AlbumArtist = "AlbumArtist 1";
                    track.Artist = "Artist 1";
                    track.Filename = "Filename 1";
                    track.Year = "1999";
                    track.FileSize = 123456789;
                    track.TrackNumber = "23";
                    track.Genre = "Genre 1";
                    track.IsChecked = true;
                    track.Length = 123;
                    list.Add(track);
                    track = new MusicTrack();
                    track.Title = "Track Title 2";
                    track.Album = "Album 2";
                    track.AlbumArtist = "AlbumArtist 2";
                    track.Artist = "Artist 2";
                    track.Filename = "Filename 2";
                    track.Year = "2013";
                    track.FileSize = 23456789;
                    track.TrackNumber = "14";
                    track.Genre = "Genre 2";
                    track.IsChecked = false;
                    track.Length = 234;
                    list.Add(track);
                    track = new MusicTrack();
                    track.Title = "Track Title 3";
                    track.Album = "Album 3";
                    track.AlbumArtist = "AlbumArtist 3";
                    track.Artist = "Artist 3";
                    track.Filename = "Filename 3";
                    track.Year = "1987";
                    track.FileSize = 34567890;
                    track.TrackNumber = "06";
                    track.Genre = "Genre 3";
                    track.IsChecked = false;
                    track.Length = 456;
                    list.Add(track);
                    return list;
                }
                IMusicTracks model = m_project as IMusicTracks;
                if (model == null) { return null; }
                return model.Tracks;
            }
        }

        /// <summary>
        /// Every non-null track is renamed, whether or not it is checked. A null or empty track
        /// list leaves everything untouched.
        /// </summary>
        public void UpdateFormatToTracks(String sNewFormat) {
            var oMusicTracks = this.Tracks;
            if (oMusicTracks != null && oMusicTracks.Count > 0) {
                foreach (var oTrack in oMusicTracks) {
                    if (oTrack != null) {
                        oTrack.TargetFilename = FilenameGenerator.Generate(oTrack, sNewFormat);
                        // Set Bindings of the converters to just fire so that the example output part
                        // will be rendered properly / updated properly
                        oTrack.FireItSelfChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Set the last clicked / "current" track. This track
        /// then will get rendered so the user can see how the current
        /// format string will look like with this track.
        /// </summary>
        public MusicTrack SelectedTrack {
            // In the designer this returns the first sample track, and because Tracks builds a new
            // list on each read, it is a fresh instance every time.
            get {
                if (BaseBindingItem.IsInDesignMode) {
                    return this.Tracks[0];
                }
                return m_currentTrack;
            }
            set {
                if (m_currentTrack == value) { return; }
                m_currentTrack = value;
                this.OnPropertyChanged("SelectedTrack");
            }
        }

        /// <summary>
        /// The stored name is appended to a fixed prefix. The default "Output" gives
        /// "MusicStudio.Style.TrackListViewItem.OutputFilePage.Output". The result is null when no
        /// such Style resource exists.
        /// </summary>
        public Style TrackListViewItemStyle {
            get {
                if (m_sTrackListViewStyleName == null || m_sTrackListViewStyleName.Length < 1) {
                    return null;
                }
                string sStyleName = "MusicStudio.Style.TrackListViewItem.OutputFilePage." + m_sTrackListViewStyleName;
                return Application.Current.Resources[sStyleName] as Style;
            }
        }

        /// <summary>
        /// A null or empty name is ignored, so once set, the style name can only be changed to
        /// another non-empty name.
        /// </summary>
        public void SetTrackListViewStyleTo(string sName) {
            if (sName == null || sName.Length <= 0) {
                return;
            }
            if (m_sTrackListViewStyleName == sName) {
                return; // Same value! Do not fire any updates then!
            }
            m_sTrackListViewStyleName = sName;
            this.OnPropertyChanged("TrackListViewItemStyle");
        }
    }
}
