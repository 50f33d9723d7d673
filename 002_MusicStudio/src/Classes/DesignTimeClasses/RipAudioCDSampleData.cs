/*
 * Adds a fixed album name, artist, genre and year to the sample track data for designer previews;
 * the setters and Reset ignore their input.
 */
using System.Windows;
using System.Windows.Controls;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes.DesignTimeClasses
{
	internal class RipAudioCDSampleData : MusicTracksSampleData, MusicStudio.Interfaces.IAlbumInformation
	{
		public RipAudioCDSampleData()
		{
		}

		public void Reset()
		{
		}

		public string AlbumName
		{
			get
			{
				return "Album name";
			}
			set
			{
			}
		}

		public string Artist
		{
			get
			{
				return "Artist name";
			}
			set
			{
			}
		}

		public string Genre
		{
			get
			{
				return "Genre name";
			}
			set
			{
			}
		}

		public string Year
		{
			get
			{
				return "2014";
			}
			set
			{
			}
		}
	}
}
