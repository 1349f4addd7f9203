/*
 * Holds the instrument tables that fill the program dropdowns. Initialize must run before GetName
 * or any dropdown reads them. It splits the supplied (bank/program, name) pairs into melodic and
 * drum sets and keeps each set as two parallel arrays, where Names[i] describes Indices[i].
 * GetName finds a program's position with Array.IndexOf in the matching index array and returns
 * the name at that position, or null if the program is not listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Component_SongPlayer;

namespace Component_DorderiaEditor
{
	public static class InstrumentInfo
	{
		public static int DrumCount;

		public static BankProgramIndex[] DrumIndices;

		public static string[] DrumNames;

		public static int MelodicCount;

		public static BankProgramIndex[] MelodicIndices;

		public static string[] MelodicNames;

		public static string GetName(BankProgramIndex bankProgramIndex)
		{
			if (bankProgramIndex.IsDrum)
			{
				int index = Array.IndexOf(DrumIndices, bankProgramIndex);

				if (index != -1)
				{
					return DrumNames[index];
				}
			}
			else
			{
				int index = Array.IndexOf(MelodicIndices, bankProgramIndex);

				if (index != -1)
				{
					return MelodicNames[index];
				}
			}

			return null;
		}

		public static void Initialize(List<KeyValuePair<BankProgramIndex, string>> programNames)
		{
			var melodics = programNames.Where(p => !p.Key.IsDrum).ToArray();

			MelodicCount = melodics.Length;

			MelodicNames = new string[MelodicCount];
			MelodicIndices = new BankProgramIndex[MelodicCount];

			for (int i = 0; i < MelodicCount; i++)
			{
				MelodicNames[i] = PrettyName(melodics[i].Value);
				MelodicIndices[i] = melodics[i].Key;
			}

			// Drum programs in bank 127 are left out of the drum lists, so GetName returns null
			// for them.
			var drums = programNames.Where(p => p.Key.IsDrum && p.Key.Bank != 127).ToArray();

			DrumCount = drums.Length;

			DrumNames = new string[DrumCount];
			DrumIndices = new BankProgramIndex[DrumCount];

			for (int i = 0; i < DrumCount; i++)
			{
				DrumNames[i] = PrettyName(drums[i].Value);
				DrumIndices[i] = drums[i].Key;
			}
		}

		/// <summary>
		/// Uppercases the first character and every character after a space outside parentheses,
		/// and leaves all other characters as they are. For example, "string ensemble (slow
		/// attack)" becomes "String Ensemble (slow attack)": "attack" follows a space but sits
		/// inside the parentheses.
		/// </summary>
		private static string PrettyName(string input)
		{
			var builder = new StringBuilder();

			bool isInBraces = false;

			for (int i = 0; i < input.Length; i++)
			{
				if (input[i] == '(')
				{
					isInBraces = true;
				}
				else if (input[i] == ')')
				{
					isInBraces = false;
				}

				if (i == 0 || !isInBraces && input[i - 1] == ' ')
				{
					builder.Append(char.ToUpperInvariant(input[i]));
				}
				else
				{
					builder.Append(input[i]);
				}
			}

			return builder.ToString();
		}
	}
}
