/*
 * Declares two static routed UI commands, each using its own name as both text and name, with
 * CustomCommands as owner, for pages to bind and handle.
 */
using System.Windows.Input;

namespace MusicStudio.Classes
{
	public static class CustomCommands
	{
		public static readonly RoutedUICommand DriveSelectionPage_OpenTrayClicked = new RoutedUICommand("DriveSelectionPage_OpenTrayClicked", "DriveSelectionPage_OpenTrayClicked", typeof(CustomCommands));

		public static readonly RoutedUICommand RecordPage_PlayTrackClicked = new RoutedUICommand("RecordPage_PlayTrackClicked", "RecordPage_PlayTrackClicked", typeof(CustomCommands));
	}
}
