/*
 * Lets subscribers replace the default post-login navigation. Execute returns true when any
 * handler ran.
 */
using System;

namespace Component_Commerce
{
	public static class LoginOverride
	{
		public static event Action Callback;

		public static bool Execute()
		{
			if (Callback != null)
			{
				Callback();
				return true;
			}

			return false;
		}
	}
}
