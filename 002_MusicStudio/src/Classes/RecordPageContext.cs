/*
 * Serves as the binding source for the recording page. It exposes the current RecordProject's
 * device, a codec summary, a stereo flag, the filename and the tracks as properties, and raises
 * change notifications for them. SetProject swaps the project and refreshes every property. If the
 * project is of any other type, the context is left without a project, and each getter then
 * returns an empty or default value. In design mode the getters return fixed sample data, so the
 * page can be previewed without a project.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Reflection;

using Ash_Lang2.Interop;
using Peru;
using Peru.Types;
using MusicStudio.Classes.Projects;

namespace MusicStudio.Classes
{
    public class RecordPageContext : BaseBindingItem
    {
        /// <summary>
        /// Null until SetProject receives a RecordProject.
        /// </summary>
        private RecordProject m_project;

        public RecordPageContext()
        {

        }

        /// <summary>
        /// Passing the same instance returns early. Anything that is not a RecordProject becomes
        /// null through the as-cast, and a full refresh still follows.
        /// </summary>
        public void SetProject(Interfaces.IProject project)
        {
            if (project == m_project)
                return;
            m_project = project as RecordProject;

            UpdateAllProperties();
        }

        /// <summary>
        /// Raises one notification for each of the five bound properties, so bindings re-read all
        /// their values.
        /// </summary>
        public void UpdateAllProperties()
        {
            OnPropertyChanged("SelectedDevice");
            OnPropertyChanged("CodecInfo");
            OnPropertyChanged("IsCodecStereo");
            OnPropertyChanged("Tracks");
            OnPropertyChanged("EnteredFileName");
        }

        public string CodecInfo
        {
            get
            {
                // A localized template whose %CODEC_INFO% placeholder is replaced either with the
                // codec's description, one value per line, or with "---" when there is no project
                // or codec.
                string text = Lang._("MusicStudio.RecordPage.Label.OutputFormat", "Output format:\n%CODEC_INFO%");
                if (IsInDesignMode)
                {
                    text = text.Replace("%CODEC_INFO%", "MP3\n44100 Hz\n320 kBit/s");
                }
                else
                {
                    if ((m_project == null) || (m_project.Codec == null))
                        text = text.Replace("%CODEC_INFO%", "---");
                    else
                        text = text.Replace("%CODEC_INFO%", m_project.Codec.ToString("\n"));
                }

                return text;
            }
        }

        public bool IsCodecStereo
        {
            get
            {
                if (IsInDesignMode)
                    return true;

                if (m_project == null || m_project.Codec == null)
                    return false;

                // True for two or more channels; a mono codec gives false.
                return m_project.Codec.Channels > 1 ? true : false;
            }
        }

        /// <summary>
        /// Raises a notification only for a public property that reflection finds on this class.
        /// Errors from GetProperty, such as a null or ambiguous name, are swallowed, so unknown
        /// names are ignored without notice.
        /// </summary>
        public void TriggerUpdateForProperty(string sPropertyName)
        {
            try
            {
                if (GetType().GetProperty(sPropertyName) != null)
                    OnPropertyChanged(sPropertyName);
            }
            catch (System.Exception)
            {
            }
        }


        public AudioRecordingDevice SelectedDevice
        {
            get
            {
                if (IsInDesignMode)
                    return new AudioRecordingDevice("Device Name", MediaAPI.DIRECTSHOW, AudioDeviceState.PRESENT);

                if (m_project == null)
                    return null;

                return m_project.AudioInDevice;
            }

            // Skips the device that is already selected, so the project's setter, which stops a
            // running recording, is not triggered without a real change. The context raises its
            // own notification after the project has switched.
            set
            {
                if (m_project == null || m_project.AudioInDevice == value)
                    return;
                m_project.AudioInDevice = value;

                OnPropertyChanged("SelectedDevice");
            }
        }

        public string EnteredFileName
        {
            get
            {
                if (IsInDesignMode)
                    return "target-filename.ext";

                if (m_project == null || m_project.Filename == null)
                    return "";

                return m_project.Filename;
            }
            // Writes straight to the project without raising a notification.
            set
            {
                if (m_project == null || IsInDesignMode)
                    return;

                m_project.Filename = value;
            }
        }

        /// <summary>
        /// A null track or a missing project is ignored; otherwise the track is added through the
        /// project's Tracks collection.
        /// </summary>
        public void AddTrack(MusicTrack track)
        {
            if (m_project == null || track == null)
                return;

            m_project.Tracks.Add(track);
        }

        public ObservableCollection<MusicTrack> Tracks
        {
            get
            {
                if (IsInDesignMode)
                {
                    // Design-time sample of three tracks; a new list is built on every read.
                    ObservableCollection<MusicTrack> trackList = new ObservableCollection<MusicTrack>();
                    MusicTrack track = null;

                    track = new MusicTrack();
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
                    trackList.Add(track);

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
                    trackList.Add(track);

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
                    trackList.Add(track);

                    return trackList;
                }

                // Null when there is no project; otherwise the getter returns whatever the
                // project's Tracks property returns.
                if (m_project == null)
                    return null;

                return m_project.Tracks;
            }
        }
    }
}
