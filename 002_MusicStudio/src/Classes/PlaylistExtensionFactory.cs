/*
 * Keeps a static registry of playlist format handlers, filled by Init, and looks handlers up by
 * name or file extension. Init must run before any lookup, or every lookup returns null; a second
 * call registers each handler again. Matching is case-insensitive, and the first hit in
 * registration order wins.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MusicStudio.Interfaces;
using MusicStudio.PlaylistExtensions;

namespace MusicStudio.Classes
{
	public class PlaylistExtensionFactory
	{
		static List<IExtension> extensions = new List<IExtension>();
		
		public static void Init()
		{
			extensions.Add(new M3U8Extension());
			extensions.Add(new M3UExtension());
			extensions.Add(new PLSExtension());
			extensions.Add(new WPLExtension());
			extensions.Add(new XSPFExtension());
		}

		public static IExtension FindPlaylistExtensionByName(String name)
		{
			foreach (IExtension ext in extensions)
			{
				// Matches when the handler's name contains the text, so a partial name such as a
				// prefix also finds a handler.
				if (ext.Name.ToLower().Contains(name.ToLower()))
				{
					return ext;
				}
			}
			return null;
		}

		/// <summary>
		/// A file extension that ends with the given one is preferred; otherwise the same substring
		/// rule applies, so registration order decides which format a short extension resolves to.
		/// </summary>
		public static IExtension FindPlaylistExtensionByExtension(String ext)
		{
			foreach (IExtension extension in extensions)
			{
				if (extension.FileExtension.ToLower().EndsWith(ext.ToLower()))
				{
					return extension;
				}
			}

			foreach (IExtension extension in extensions)
			{
				if (extension.FileExtension.ToLower().Contains(ext.ToLower()))
				{
					return extension;
				}
			}

			return null;
		}

		/// <summary>
		/// Copies the current list, so changes to the returned collection leave the registry
		/// untouched.
		/// </summary>
		public static ObservableCollection<IExtension> CreateObservableExtensionList()
		{
			return new ObservableCollection<IExtension>(extensions);
		}

		/// <summary>
		/// A read-only view over the live list, so it also shows handlers registered later.
		/// </summary>
		public static ReadOnlyCollection<IExtension> Extensions { get { return extensions.AsReadOnly(); } }
	}
}
