using System;

namespace Component_SongPlayer
{
	// float math used by the voices
	public static class MathHelper
	{
		public static float Abs(float value)
		{
			return value < 0 ? -value : value;
		}

		public static float Floor(float value)
		{
			return (float)Math.Floor(value);
		}
	}
}
