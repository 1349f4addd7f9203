using System;

namespace Component_SongPlayer
{
	public static class Frequency
	{
		// the frequency ratio of an interval in semitones (12 = an octave = 2)
		public static double SemitonesDouble(double semitones)
		{
			return Math.Pow(2, semitones / 12.0);
		}
	}
}
