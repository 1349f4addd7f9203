using System;

namespace Component_SongPlayer
{
	public static class Pan
	{
		// -1 (left) to 1 (right), equal power: both sides at 0.707 in the middle
		public static void ConstantPower(float pan, out float left, out float right)
		{
			double angle = (pan + 1) * Math.PI / 4;
			left = (float)Math.Cos(angle);
			right = (float)Math.Sin(angle);
		}

		// -1 (left) to 1 (right), the other side is turned down: both sides at 1 in the middle
		public static void Balance(float pan, out float left, out float right)
		{
			left = pan > 0 ? 1 - pan : 1;
			right = pan < 0 ? 1 + pan : 1;
		}
	}
}
