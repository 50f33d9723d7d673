/*
 * Implements the track list interface with fixed values so the designer can preview track views.
 * Three sample tracks are added only when the constructor runs in design mode, so at run time the
 * list starts empty. Every other member returns a constant, the methods do nothing, and neither
 * event is raised in this class.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes.DesignTimeClasses
{
	internal class MusicTracksSampleData : BaseBindingItem, MusicStudio.Interfaces.IMusicTracks
	{
		protected ObservableCollection<MusicTrack> tracks = new ObservableCollection<MusicTrack>();

		public MusicTracksSampleData()
		{
			// Outside the designer no tracks are added, so runtime use sees an empty collection
			// until Tracks is replaced.
			if (BaseBindingItem.IsInDesignMode)
			{
				tracks.Add(new MusicTrack
				{
					Title = "Track Title 1",
					Album = "Album 1",
					AlbumArtist = "AlbumArtist 1",
					Artist = "Artist 1",
					Filename = "Filename 1",
					Year = "1999",
					FileSize = 123456789,
					TrackNumber = "23",
					Genre = "Genre 1",
					IsChecked = true,
					Length = 4470
				});
				tracks.Add(new MusicTrack
				{
					Title = "Track Title 2",
					Album = "long Album 2 abc xyz 123",
					AlbumArtist = "AlbumArtist 2",
					Artist = "Artist 2",
					Filename = "Filename 2",
					Year = "2013",
					FileSize = 23456789,
					TrackNumber = "14",
					Genre = "Genre 2",
					IsChecked = false,
					Length = 234
				});
				tracks.Add(new MusicTrack
				{
					Title = "Track Title 3",
					Album = "Album 3",
					AlbumArtist = "AlbumArtist 3",
					Artist = "Artist 3",
					Filename = "Filename 3",
					Year = "1987",
					FileSize = 34567890,
					TrackNumber = "06",
					Genre = "Genre 3",
					IsChecked = false,
					Length = 456
				});
			}
		}

		public bool IsAddingFiles
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Files are accepted and ignored, and IsAddingFiles stays false, so views bound to it show
		/// no add in progress.
		/// </summary>
		public void AddFiles(string rootURI, string[] files)
		{
		}

		public void CancelAddFilesProgress()
		{
		}

		public ObservableCollection<MusicTrack> Tracks
		{
			get
			{
				return this.tracks;
			}
			// Replaces the collection without raising a property change notification.
			set
			{
				this.tracks = value;
			}
		}

		public event MusicStudio.Types.TrackLoaded TrackLoaded;

		public bool CanEditFileTags
		{
			get
			{
				return true;
			}
		}

		public int CompleteDuration
		{
			get
			{
				return 1234;
			}
		}

		public long EstimatedSize
		{
			get
			{
				return 23456789;
			}
		}

		public MusicStudio.Interfaces.EstimateType EstimateType
		{
			get
			{
				return MusicStudio.Interfaces.EstimateType.FILE;
			}
		}

		public bool CanReorderTracks
		{
			get
			{
				return true;
			}
		}

		public Style TrackListViewItemStyle
		{
			get
			{
				return null;
			}
		}

		public event EventHandler<AddFilesFinishedEventArgs> AddFilesFinished;

		public object TracklistDescription
		{
			get
			{
				return "This is a TracklistDescription.";
			}
		}

		public void updateEstimatedSize()
		{
		}

		public bool CanChangeTrackList
		{
			get
			{
				return true;
			}
		}

		public bool DoAddAllFiles
		{
			get
			{
				return false;
			}
		}

		public bool HasExtendedSettings
		{
			get
			{
				return true;
			}
		}
	}
}
