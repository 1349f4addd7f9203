/*
 * Caches the session's contents as a list, refreshed on request and read through the
 * CachedUserSongs property.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Component_Commerce
{
	public class CachedUserSongsProvider : ICachedUserSongsProvider
	{
		private List<Content> cachedUserSongs = new List<Content>();

		public List<Content> CachedUserSongs
		{
			get
			{
				return cachedUserSongs;
			}
		}

		public void UpdateCachedUserSongs(System.Action callback = null)
		{
			Commerce.Instance.Session.TryUpdateContents((success, listContents) =>
			{
				if (success)
				{
					// Replaces the whole list with only approved lessons, sorted by name, before
					// the callback runs.
					cachedUserSongs = listContents.Where(song => song.IsLesson && song.State == ContentState.Approved).OrderBy(song => song.Name).ToList();
					callback?.Invoke();
				}
				else
				{
					// The cached list stays as it was and the callback is not invoked.
					Commerce.Instance.ShowPopupNetworkProblem(null);
				}
			});
		}
	}
}
