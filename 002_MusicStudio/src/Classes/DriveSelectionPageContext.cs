/*
 * View-model for the drive selection page. It serves either the source drive (READ) or the target
 * drive (WRITE) from the current project. Setting SelectionMode loads the matching project
 * interface from AppInfo and clears the other one, so at most one of the two project fields is
 * non-null. The remaining properties forward to that project, preferring the source one, and give
 * null when neither is set. In the designer, Drives returns a fixed list of sample drives instead
 * of asking a project.
 */
using System.Collections.Generic;

using Adav2.Interop;
using Adav2.Interop.Types;

using Ash_Lang2.Interop;
using MusicStudio.Interfaces;
using System.Collections.ObjectModel;

namespace MusicStudio.Classes
{
    public class DriveSelectionPageContext : BaseBindingItem
    {
        /// <summary>
        /// Only the mode is set here. No project is loaded until SelectionMode is assigned, so
        /// HasProjectForSelectionMode is false after construction.
        /// </summary>
        public DriveSelectionPageContext()
        {
            m_selectionMode = Types.DriveType.READ;
        }
        /// <summary>
        /// The drive-check delegate of whichever project is active, or null when there is none.
        /// </summary>
        public AdavDrive.DriveOkHandler DriveOkCheckCallback
        {
            get
            {
                if (m_srcProject != null)
                {
                    return m_srcProject.IsDriveOk;
                }
                if (m_targetProject != null)
                {
                    return m_targetProject.IsDriveOk;
                }
                return null;
            }
        }
        /// <summary>
        /// The title text comes from the language table and depends only on the mode. Any mode
        /// other than READ gets the target-drive title.
        /// </summary>
        public string PageTitle
        {
            get
            {
                if (m_selectionMode == Types.DriveType.READ)
                {
                    return Lang.@_("MusicStudio.Pages.DriveSelectionPage.Title.SourceDrive", "Select the source drive");
                }
                else
                {
                    return Lang.@_("MusicStudio.Pages.DriveSelectionPage.Title.TargetDrive", "Select the target drive");
                }
            }
        }
        public Types.DriveType SelectionMode
        {
            get
            {
                return m_selectionMode;
            }
            set
            {
                // Assigning the same mode again is skipped only when a project is already loaded.
                // So assigning READ right after construction still loads the source project.
                if (m_selectionMode == value && HasProjectForSelectionMode) return;
                m_selectionMode = value;
                // A mode that is neither READ nor WRITE leaves both projects null.
                m_srcProject    = (value == Types.DriveType.READ)  ? AppInfo.GetProjectAs<ISelectedSourceDrive>() : null;
                m_targetProject = (value == Types.DriveType.WRITE) ? AppInfo.GetProjectAs<ISelectedTargetDrive>() : null;

                // Drives is read after the project fields change, so this updates the new
                // project's drives. An empty collection stands in when Drives is null.
                foreach (var drive in Drives ?? new ObservableCollection<AdavDrive>())
                {
                    drive.SpeedTypeToRead = value;
                }

                // Every property that depends on the active project is announced, because all of
                // them may now return different values.
                OnPropertyChanged("Drives");
                OnPropertyChanged("HasProjectForSelectionMode");
                OnPropertyChanged("ExcludeTargetDrivesOfSourceTracks");
                OnPropertyChanged("SelectedDrive");
                OnPropertyChanged("SelectedSpeed");
                OnPropertyChanged("DriveChangedCallback");
            }
        }
        public bool HasProjectForSelectionMode
        {
            get
            {
                return (m_srcProject != null || m_targetProject != null);
            }
        }
        public bool ExcludeTargetDrivesOfSourceTracks
        {
            get
            {
                // True only in WRITE mode, and only when the target project asks for the drives
                // holding the source tracks to be excluded.
                return (m_selectionMode == Types.DriveType.WRITE && m_targetProject != null && m_targetProject.ExcludeDrivesOfSourceTracks);
            }
        }
        public AdavDrive SelectedDrive
        {
            get
            {
                if (m_srcProject != null)
                {
                    return m_srcProject.SelectedSourceDrive;
                }
                if (m_targetProject != null)
                {
                    return m_targetProject.SelectedTargetDrive;
                }
                return null;
            }
            // With no active project the assignment is dropped silently.
            set
            {
                if (m_srcProject != null)
                {
                    m_srcProject.SelectedSourceDrive = value;
                }
                else
                if (m_targetProject != null)
                {
                    m_targetProject.SelectedTargetDrive = value;
                }
            }
        }
        /// <summary>
        /// The speed chosen on the selected drive. It is null when no drive is selected.
        /// </summary>
        public DriveSpeed SelectedSpeed
        {
            get
            {
                if (m_srcProject != null && m_srcProject.SelectedSourceDrive != null)
                {
                    return m_srcProject.SelectedSourceDrive.SelectedDriveSpeed;
                }
                if (m_targetProject != null && m_targetProject.SelectedTargetDrive != null)
                {
                    return m_targetProject.SelectedTargetDrive.SelectedDriveSpeed;
                }
                return null;
            }
        }
        /// <summary>
        /// Gets or sets the drive-change callback on the active project. A set with no active
        /// project has no effect.
        /// </summary>
        public Adav2.Interop.ADAV.DriveChangedCallback DriveChangedCallback
        {
            get
            {
                if (m_srcProject != null)
                {
                    return m_srcProject.DriveChangedCallback;
                }
                if (m_targetProject != null)
                {
                    return m_targetProject.DriveChangedCallback;
                }
                return null;
            }
            set
            {
                if (m_srcProject != null)
                {
                    m_srcProject.DriveChangedCallback = value;
                }
                else
                if (m_targetProject != null)
                {
                    m_targetProject.DriveChangedCallback = value;
                }
            }
        }
        public ObservableCollection<AdavDrive> Drives
        {
            get
            {
                // The designer gets four sample drives. The third one carries three sample music
                // tracks and is marked as having a disc.
                if (IsInDesignMode)
                {
                    ObservableCollection<AdavDrive> drives = new ObservableCollection<AdavDrive>();

                    AdavDrive  drive;

                    //	#########################################
                    drive = new AdavDrive("D:", "Bla Bla Bla", 1234567890, "Test-CD", false);
                    drives.Add(drive);
                    //	#########################################
                    drive = new AdavDrive("E:", "Bli Bli Bli", -1, "Unbekannt (loading)", true);
                    drives.Add(drive);
                    //	#########################################
                    drive = new AdavDrive("F:", "Dummy Device", -1, "Audio", false);

                    List<MusicTrack> tracks = new List<MusicTrack>();
                    MusicTrack m;

                    m = new MusicTrack();
                    m.Title = "Track Title 1";
                    m.Album = "Album 1";
                    m.AlbumArtist = "AlbumArtist 1";
                    m.Artist = "Artist 1";
                    m.Filename = "Filename 1";
                    m.Year = "1999";
                    m.FileSize = 123456789;
                    m.TrackNumber = "23";
                    m.Genre = "Genre 1";
                    m.IsChecked = true;
                    m.Length = 123;

                    tracks.Add(m);

                    m = new MusicTrack();
                    m.Title = "Track Title 2";
                    m.Album = "Album 2";
                    m.AlbumArtist = "AlbumArtist 2";
                    m.Artist = "Artist 2";
                    m.Filename = "Filename 2";
                    m.Year = "2013";
                    m.FileSize = 23456789;
                    m.TrackNumber = "14";
                    m.Genre = "Genre 2";
                    m.IsChecked = false;
                    m.Length = 234;

                    tracks.Add(m);

                    m = new MusicTrack();
                    m.Title = "Track Title 3";
                    m.Album = "Album 3";
                    m.AlbumArtist = "AlbumArtist 3";
                    m.Artist = "Artist 3";
                    m.Filename = "Filename 3";
                    m.Year = "1987";
                    m.FileSize = 34567890;
                    m.TrackNumber = "06";
                    m.Genre = "Genre 3";
                    m.IsChecked = false;
                    m.Length = 456;

                    tracks.Add(m);
                    drive.TrackList = tracks;
                    drive.HasDisc = true;
                    drives.Add(drive);
                    //	#########################################
                    drive = new AdavDrive("T:", "Any drive name", 234567890, "Test-DVD", false);
                    drives.Add(drive);
                    //	#########################################                    

                    return drives;
                }
                // At run time the active project owns the collection. It is returned as is, so
                // changes to it show up on the page.
                if (m_srcProject != null)
                {
                    return m_srcProject.Drives;
                }
                if (m_targetProject != null)
                {
                    return m_targetProject.Drives;
                }
                return null;
            }
        }


        /// <summary>
        /// Drives which project field the mode setter fills, and which page title is shown.
        /// </summary>
        Types.DriveType            m_selectionMode;

        ISelectedSourceDrive m_srcProject;
        ISelectedTargetDrive m_targetProject;
    }
}
