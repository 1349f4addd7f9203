/*
 * Names a note by its semitone distance above a reference pitch taken from the key's fifths and
 * the transposition.
 */
using System.Text;
using Component_MusicXml;

namespace Component_Gakufu
{
	public static class IndianHelper
	{
		private static readonly string[] IndianNames =
		{
			"S",
			"r",
			"R",
			"g",
			"G",
			"m",
			"M",
			"P",
			"d",
			"D",
			"n",
			"N"
		};

		public static string GetNoteName(int note, int fifths, int transpose)
		{
			var normalizedNote = 48 + (fifths*7 + transpose).Normalize(true);
			while (note < normalizedNote)
				note += 12;

			// Octave shifts move the note into [reference, reference+12); for example, reference
			// 48 and note 62 give 50, offset 2, "R".
			var end = normalizedNote + 12;
			while (note >= end)
				note -= 12;

			var offset = note - normalizedNote;

			var result = new StringBuilder();

			result.Append(IndianNames[offset]);

			return result.ToString();
		}
	}
}
