/*
 * Holds a cached list of user songs and refreshes it, optionally calling back afterwards.
 */
using System;
using System.Collections.Generic;

namespace Component_Commerce
{
	public interface ICachedUserSongsProvider
	{
		List<Content> CachedUserSongs { get; }
		void UpdateCachedUserSongs(Action callback = null);
	}
}
