using System;

namespace Component_SongPlayer
{
	public static class Volume
	{
		// gain of a note from its velocity (0-127, squared curve) and a volume in decibels
		public static float Calculate(int velocity, float volumeDb)
		{
			float v = velocity / 127f;
			return v * v * DecibelsToGain(volumeDb);
		}

		private static float DecibelsToGain(float decibels)
		{
			return (float)Math.Pow(10, decibels / 20.0);
		}
	}
}
