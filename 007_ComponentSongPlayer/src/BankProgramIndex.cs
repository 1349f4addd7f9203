using System;
using System.Globalization;

namespace Component_SongPlayer
{
	/// <summary>
	/// An instrument by bank and program (0-127), melodic or drum kit. Instrument bundles are named
	/// "&lt;index&gt; &lt;name&gt;", with the index written "&lt;bank&gt;-&lt;program&gt;" for a melodic
	/// instrument and "d&lt;bank&gt;-&lt;program&gt;" for a drum kit, e.g. "0-0 acoustic grand piano",
	/// "d0-0 standard kit".
	/// </summary>
	public struct BankProgramIndex : IEquatable<BankProgramIndex>
	{
		// the general midi families, eight programs each
		private static readonly string[] CategoryNames =
		{
			"Piano", "Chromatic Percussion", "Organ", "Guitar", "Bass", "Strings", "Ensemble", "Brass",
			"Reed", "Pipe", "Synth Lead", "Synth Pad", "Synth Effects", "Ethnic", "Percussive", "Sound Effects"
		};

		public readonly int Bank;
		public readonly int Program;
		public readonly bool IsDrum;

		public BankProgramIndex(int bank, int program, bool isDrum)
		{
			Bank = bank;
			Program = program;
			IsDrum = isDrum;
		}

		// name of the program's family
		public string GetCategoryName()
		{
			if (IsDrum)
			{
				return "Drums";
			}

			return Program >= 0 && Program < 128 ? CategoryNames[Program / 8] : "Unknown";
		}

		/// <summary>
		/// Reads the index at the start of a bundle's file name. A name without an index, or a
		/// bundle's manifest, gives bank and program -1, which no song asks for.
		/// </summary>
		public static BankProgramIndex Parse(string fileName)
		{
			string token = fileName ?? string.Empty;
			if (token.EndsWith(".manifest", StringComparison.OrdinalIgnoreCase))
			{
				return new BankProgramIndex(-1, -1, false);
			}

			int space = token.IndexOf(' ');
			if (space != -1)
			{
				token = token.Substring(0, space);
			}

			bool isDrum = token.StartsWith("d", StringComparison.OrdinalIgnoreCase);
			if (isDrum)
			{
				token = token.Substring(1);
			}

			string[] parts = token.Split('-');
			int bank;
			int program;
			if (parts.Length == 2 &&
				int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out bank) &&
				int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out program))
			{
				return new BankProgramIndex(bank, program, isDrum);
			}

			return new BankProgramIndex(-1, -1, false);
		}

		public bool Equals(BankProgramIndex other)
		{
			return Bank == other.Bank && Program == other.Program && IsDrum == other.IsDrum;
		}

		public override bool Equals(object obj)
		{
			return obj is BankProgramIndex && Equals((BankProgramIndex)obj);
		}

		public override int GetHashCode()
		{
			return (Bank * 128 + Program) * 2 + (IsDrum ? 1 : 0);
		}

		public override string ToString()
		{
			return (IsDrum ? "d" : string.Empty) + Bank + "-" + Program;
		}
	}
}
