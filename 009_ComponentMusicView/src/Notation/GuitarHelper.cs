/*
 * Places MIDI note numbers on a fretted-instrument fretboard and transposes chord names by
 * semitones. A tuning is an array of open-string note numbers, lowest string first, and
 * NoteToFretboard picks the string that gives the lowest fret. TransposeChord splits slash chords
 * and separates each root from its suffix with SplitChord. TransposeNote then moves the root
 * through twelve-name tables, spelling the result with flats, sharps or a mixed set.
 */
using System;

namespace Component_MusicView.Notation
{
	public static class GuitarHelper
	{
		public static int[] BassTuning = new[] { 28, 33, 38, 43 };

		public static int[] StandardTuning = new[] { 40, 45, 50, 55, 59, 64 };

		private static string[] Flats = new[] { "C", "D♭", "D", "E♭", "E", "F", "G♭", "G", "A♭", "A", "B♭", "B" };
		private static string[] Mixed = new[] { "C", "C♯", "D", "E♭", "E", "F", "F♯", "G", "G♯", "A", "B♭", "B" };
		private static string[] Sharps = new[] { "C", "C♯", "D", "D♯", "E", "F", "F♯", "G", "G♯", "A", "A♯", "B" };

		public static bool IsChord(string chord)
		{
			return !string.IsNullOrEmpty(chord) && chord != "-";
		}

		/// <summary>
		/// With wrapOutOfRange set, the note is first moved by octaves into the span from the
		/// lowest open string up to the highest string plus maxFret. Example with StandardTuning:
		/// note 40 gives string 0, fret 0. Note 45 gives string 1, fret 0 rather than string 0,
		/// fret 5, because the lower fret wins.
		/// </summary>
		public static void NoteToFretboard(int[] tuning, int note, int maxFret, out int guitarString, out int guitarFret, bool wrapOutOfRange = false)
		{
			if (wrapOutOfRange)
			{
				while (note < tuning[0])
				{
					note += 12;
				}

				while (note > tuning[tuning.Length - 1] + maxFret)
				{
					note -= 12;
				}
			}

			guitarFret = 0;
			guitarString = -1;

			{
				int min = int.MaxValue;

				for (int j = 0; j < tuning.Length; j++)
				{
					int fret = note - tuning[j];
					if (fret >= 0 && fret < min)
					{
						min = fret;
						guitarFret = fret;
						guitarString = j;
					}
				}
			}

			// A note below every open string leaves guitarString at -1, and a note above the top
			// string's maxFret leaves the fret too high. Both cases report -1 for string and fret.
			if (guitarString < 0 || guitarString >= tuning.Length || (guitarFret < 0 || guitarFret > maxFret))
			{
				guitarString = guitarFret = -1;
			}
		}

		public static string TransposeChord(string chord, int tranpose, bool? preferFlats)
		{
			if (string.IsNullOrEmpty(chord))
			{
				return string.Empty;
			}

			int indexOf = chord.IndexOf("/", StringComparison.InvariantCulture);

			if (indexOf != -1)
			{
				string left = chord.Substring(0, indexOf);
				string right = chord.Substring(indexOf + 1);
				return TransposeChord(left, tranpose, preferFlats) + "/" + TransposeChord(right, tranpose, preferFlats);
			}

			// Chords whose first character is N are returned unchanged.
			if (chord[0] == 'N')
			{
				return chord;
			}

			// Brings the amount into 0..11; for example, -3 becomes 9.
			while (tranpose < 0)
			{
				tranpose += 12;
			}

			tranpose %= 12;

			SplitChord(chord, out string start, out string rest);
			return TransposeNote(start, tranpose, preferFlats) + rest;
		}

		/// <summary>
		/// As algumas notas incomuns possuem equivalencia parecida. Logo, cabe blindarmos a entrada, para podermos
		/// efetuar transposicao sem nos preocuparmos com notas como B♯ e E♯, que sao um tanto diferentes.
		/// </summary>
		private static string NormalizeUncommonNote(string chord)
		{
			switch (chord)
			{
				case "C♭":
					return "B";
				case "F♭":
					return "E";
				case "B♯":
					return "C";
				case "E♯":
					return "F";
				default:
					return chord;
			}
		}

		private static void SplitChord(string chord, out string note, out string modifier)
		{
			note = string.Empty;
			modifier = string.Empty;
			int length = chord.Length;

			if (length == 0)
			{
				return;
			}

			if (length == 1)
			{
				note = chord;
				return;
			}

			if (chord[1] == '♯' || chord[1] == '♭')
			{
				if (length == 2)
				{
					note = chord;
					return;
				}

				note = chord.Substring(0, 2);
				modifier = chord.Substring(2, chord.Length - 2);
			}
			else
			{
				note = chord.Substring(0, 1);
				modifier = chord.Substring(1, chord.Length - 1);
			}
		}

		private static string TransposeNote(string note, int transpose, bool? preferFlats)
		{
			note = NormalizeUncommonNote(note);

			// Roots containing ♭ are looked up in the flat table and all others in the sharp
			// table. A root found in neither is returned after normalization only.
			int i = Array.IndexOf(note.Contains("♭") ? Flats : Sharps, note);
			if (i == -1)
			{
				return note;
			}

			i += transpose;
			while (i < 0)
			{
				i += 12;
			}

			i %= 12;

			if (preferFlats != null)
			{
				return preferFlats.Value ? Flats[i] : Sharps[i];
			}

			// With no preference, Mixed spells C♯, F♯ and G♯ as sharps and the rest as flats. For
			// example, A up one semitone is index 10, which gives B♭.
			return Mixed[i];
		}
	}
}
