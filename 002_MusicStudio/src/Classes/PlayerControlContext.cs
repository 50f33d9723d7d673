/*
 * Holds the state a player view binds to: either a project track with its index in the project's
 * list, or a standalone audio source, plus the display title, album, cover art, duration and
 * playback position. Setting CurrentTrackIndex resolves the index into Track. Track and
 * AudioSource each clear the other's state, dispose the audio source held before, and raise
 * notifications for the derived read-only flags. Previous and next navigation walks the project's
 * list and skips unchecked tracks only when DoPlayCheckedProjectTracksOnly is set. Duration has to
 * be assigned before CurrentTime, because CurrentTime is clamped to the current duration.
 */
using System;
using System.Windows;
using System.Windows.Media;
using MusicStudio.Interfaces;
using Ash_Lang2.Interop;
using MusicStudio.Interop.Classes;

namespace MusicStudio.Classes
{
	internal class PlayerControlContext : BaseBindingItem
	{
		public PlayerControlContext()
		{
			// In the designer a sample track is written straight into the field, so the Track
			// setter's disposal and notification logic does not run.
			if (IsInDesignMode)
			{
				MusicTrack track = new MusicTrack();
				track.Title = "Track Title 1";
				track.Album = "Album 1";
				track.AlbumArtist = "AlbumArtist 1";
				track.Artist = "Artist 1";
				track.Filename = "Filename 1";
				track.Year = "1999";
				track.FileSize = 123456789L;
				track.TrackNumber = "23";
				track.Genre = "Genre 1";
				track.IsChecked = true;
				track.Length = 12345;
				m_currentTrack = track;
			}
		}

		/// <summary>
		/// These getters have no setters, so their change notifications are raised here whenever
		/// the current track or audio source is replaced.
		/// </summary>
		protected void UpdateReadonlyProperties()
		{
			OnPropertyChanged("HasTrack");
			OnPropertyChanged("HasAudioSource");
			OnPropertyChanged("HasPlayableContent");
			OnPropertyChanged("CoverArt");
		}

		private IMusicTracks m_project;
		public IMusicTracks Project
		{
			get { return m_project; }
			set
			{
				// A new project clears the track and asks for index -1; with a null project the
				// index setter returns early, so the stored index and its notifications are left
				// as they were.
				m_project = value;
				Track = null;
				CurrentTrackIndex = -1;
			}
		}

		/// <summary>
		/// -1 means no project track is selected; the index setter collapses every out-of-range
		/// value to this.
		/// </summary>
		private int m_currentTrackIndex = -1;

		public int RealProjectTrackCount
		{
			get
			{
				if (m_project == null)
					return 0;
				return m_project.Tracks.Count;
			}
		}

		/// <summary>
		/// Walks the whole list on every read, and HasPreviousTrack and HasNextTrack call it
		/// through the navigation helpers.
		/// </summary>
		public int ProjectCheckedTrackCount
		{
			get
			{
				if (m_project == null)
					return 0;
				int c = 0;
				foreach (MusicTrack track in m_project.Tracks)
				{
					if (track.IsChecked)
						++c;
				}
				return c;
			}
		}

		public bool DoPlayCheckedProjectTracksOnly { get; set; }

		/// <summary>
		/// Scans backward from the slot before the current one and returns the first checked track,
		/// or simply the previous slot when the checked-only flag is off. The guard still requires
		/// at least one checked track, so with none checked it returns -1 in both modes. Example:
		/// current 3 with the flag on, track 2 unchecked and track 1 checked gives 1; a current
		/// index of 0 or -1 gives -1.
		/// </summary>
		private int GetPreviousProjectTrackIndex()
		{
			if (ProjectCheckedTrackCount > 0 && m_currentTrackIndex > 0)
			{
				for (int i = m_currentTrackIndex - 1; i >= 0; --i)
				{
					if (m_project.Tracks[i].IsChecked || !DoPlayCheckedProjectTracksOnly)
						return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Mirror of the backward scan. From index -1 the scan starts at slot 0, so this can return
		/// a track even when nothing is selected.
		/// </summary>
		private int GetNextProjectTrackIndex()
		{
			int trackCount = RealProjectTrackCount;
			if (ProjectCheckedTrackCount > 0 && m_currentTrackIndex < (trackCount - 1))
			{
				for (int i = m_currentTrackIndex + 1; i < trackCount; ++i)
				{
					if (m_project.Tracks[i].IsChecked || !DoPlayCheckedProjectTracksOnly)
						return i;
				}
			}
			return -1;
		}

		public bool HasPreviousTrack { get { return (GetPreviousProjectTrackIndex() != -1); } }

		/// <summary>
		/// The extra index check keeps "next" unavailable until a track has been selected, even
		/// though the scan from -1 would find the first track.
		/// </summary>
		public bool HasNextTrack { get { return ((GetNextProjectTrackIndex() != -1) && (m_currentTrackIndex >= 0)); } }

		public int CurrentTrackIndex
		{
			get { return m_currentTrackIndex; }
			// Assigning a value resolves it into Track, or clears Track for values outside the
			// list. Example: with 5 tracks, 5 or -2 both become -1.
			set
			{
				if (m_project == null)
					return;
				m_currentTrackIndex = value;
				if ((m_currentTrackIndex < 0) || (m_currentTrackIndex >= RealProjectTrackCount))
				{
					m_currentTrackIndex = -1;
					Track = null;
				}
				else
					Track = m_project.Tracks[m_currentTrackIndex];

				OnPropertyChanged("CurrentTrackIndex");
				OnPropertyChanged("HasPreviousTrack");
				OnPropertyChanged("HasNextTrack");
			}
		}

		/// <summary>
		/// Returns true only when the index actually moved; with no eligible previous track it
		/// changes nothing and returns false.
		/// </summary>
		public bool GoToPreviousProjectTrack()
		{
			int oldIndex = m_currentTrackIndex;

			int prevIndex = GetPreviousProjectTrackIndex();
			if (prevIndex == -1)
				return false;
			CurrentTrackIndex = prevIndex;

			return (oldIndex != m_currentTrackIndex);
		}

		public bool GoToNextProjectTrack()
		{
			int oldIndex = m_currentTrackIndex;

			int nextIndex = GetNextProjectTrackIndex();
			if (nextIndex == -1)
				return false;
			CurrentTrackIndex = nextIndex;

			return (oldIndex != m_currentTrackIndex);
		}

		public bool HasTrack { get { return (m_currentTrack != null); } }

		private MusicTrack m_currentTrack;
		public MusicTrack Track
		{
			get { return m_currentTrack; }
			// A different track always disposes the current audio source first, so a track and a
			// standalone source are never kept together. Title and Album come from format
			// placeholders filled from the track's tags. Reassigning the same track only rewinds
			// to 0 and refreshes Duration. Duration is set before CurrentTime in both branches
			// because CurrentTime is clamped to it.
			set
			{
				if (m_currentTrack != value)
				{
					if (m_currentAudioSource != null)
						m_currentAudioSource.Dispose();
					m_currentAudioSource = null;
					m_currentTrack = value;
					UpdateReadonlyProperties();
                    if (m_currentTrack != null)
                    {
                        Duration = m_currentTrack.Length;
                        Title = FilenameGenerator.ReplaceTrackValuesInFormatString(m_currentTrack, "%TITLE_OR_FILENAME%", false);
                        Album = FilenameGenerator.ReplaceTrackValuesInFormatString(m_currentTrack, "%ALBUM%", false);
                    }
                    else
                    {
                        Duration = 0;
                        Title = null;
                        Album = null;
                    }
					CurrentTime = 0;
				}
				else
				{
					CurrentTime = 0;
					Duration = (m_currentTrack != null) ? m_currentTrack.Length : 0;
				}
			}
		}

		public bool HasAudioSource { get { return (m_currentAudioSource != null); } }

		private AudioSource m_currentAudioSource;
		public AudioSource AudioSource
		{
			get { return m_currentAudioSource; }
			set
			{
				// A new source drops the track field directly, without the Track setter's logic,
				// and takes over disposal of the source: it is disposed when replaced here or when
				// a different Track is assigned. Title and Album are cleared, so the title falls
				// back to the localized placeholder.
				if (m_currentAudioSource != value)
				{
                    if (m_currentTrack != null)
                        m_currentTrack = null;
					if (m_currentAudioSource != null)
						m_currentAudioSource.Dispose();
					m_currentAudioSource = value;
					UpdateReadonlyProperties();
                    if (m_currentAudioSource == null)
                        Duration = 0;
                    else
                        Duration = m_currentAudioSource.Duration;
                    Title = null;
                    Album = null;
					CurrentTime = 0;
				}
			}
		}

		private string m_sTitle;
		public string Title
		{
			get
			{
				// A null title shows the localized "nothing selected" text instead of an empty
				// string.
				if (m_sTitle == null)
					return Lang._("MusicStudio.Player.NoTitle", "No track selected");
				else
					return m_sTitle;
			}
			set
			{
				// Whitespace-only input is stored as null, and a notification is raised only when
				// the stored value really changes.
				string t = (value == null) ? null : value.Trim();
				if ((t != null) && (t.Length < 1))
					t = null;

				if (m_sTitle != t)
				{
					m_sTitle = t;
					OnPropertyChanged("Title");
				}
			}
		}

		private string m_sAlbum;
		public string Album
		{
			get { return m_sAlbum; }
			set
			{
				string a = (value == null) ? null : value.Trim();
				if ((a != null) && (a.Length < 1))
					a = null;

				if (m_sAlbum != a)
				{
					m_sAlbum = a;
					OnPropertyChanged("Album");
				}
			}
		}

		public ImageSource CoverArt
		{
			get
			{
				// Falls back to the application's default cover resource in the designer, with no
				// track, or when the track has no art.
				if (IsInDesignMode || (m_currentTrack == null) || (m_currentTrack.CoverArt == null))
					return Application.Current.Resources["MusicStudio.Style.AudioTrackCoverImage"] as ImageSource;
				else
					return m_currentTrack.CoverArt;
			}
		}

		private double m_fDuration;
		public double Duration
		{
			get { return m_fDuration; }
			set
			{
				// NaN and negative values are stored as 0. CurrentTime is not re-clamped when the
				// duration shrinks.
				if (!Utils.IsDoubleEqual(m_fDuration, value, Double.Epsilon))
				{
					m_fDuration = value;
					if (Double.IsNaN(m_fDuration))
						m_fDuration = 0;
					else if (m_fDuration < 0)
						m_fDuration = 0;
					OnPropertyChanged("Duration");
				}
			}
		}

		private double m_fCurrentTime;
		public double CurrentTime
		{
			get { return m_fCurrentTime; }
			set
			{
				if (!Utils.IsDoubleEqual(m_fCurrentTime, value, Double.Epsilon))
				{
					// The result stays within 0 to Duration. Example: with Duration 200, 250
					// becomes 200, and -3 or NaN becomes 0.
					m_fCurrentTime = value;
					if (Double.IsNaN(m_fCurrentTime))
						m_fCurrentTime = 0;
					else if (m_fCurrentTime < 0)
						m_fCurrentTime = 0;
					else if (m_fCurrentTime > m_fDuration)
						m_fCurrentTime = m_fDuration;
					OnPropertyChanged("CurrentTime");
				}
			}
		}
	}
}
