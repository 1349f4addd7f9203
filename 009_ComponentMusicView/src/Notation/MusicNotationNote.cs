/*
 * Holds one pitch of a chord: its transposed MIDI number, its staff line for the clef, and an
 * accidental that starts as 1 when the helper reports a sharp and 0 otherwise. Guitar and bass tab
 * notes are attached later.
 */
namespace Component_MusicView.Notation
{
	using UnityEngine;


	public class MusicNotationNote
	{
		public readonly MusicNotationChord Chord;
		public int Accidental;
		public MusicNotationGuitarNote BassNote;
		public MusicNotationGuitarNote GuitarNote;
		public float Line;
		public int Note;
		public float OffsetX;


		public MusicNotationNote(MusicNotationChord chord)
		{
			Chord = chord;
		}

		public MusicNotationNote(MusicNotationChord chord, int note, bool isBassClef) : this(chord)
		{
			Note = note;
			Line = MusicNotationHelper.CalculateLine(Note, isBassClef);
			Accidental = MusicNotationHelper.IsSharp(Note) ? 1 : 0;
		}


		/// <summary>
		/// Doubles Line so that positions between lines become integers; this is the key scale of
		/// the measure's accidental buffer.
		/// </summary>
		public int IntLine => (int) (Line * 2);

		public bool IsLine => Mathf.Approximately(Line - (int) Line, 0);

		public bool IsPartOfChordWithOffset { get; set; }


		/// <summary>
		/// Copies pitch, accidental, line and offset only; guitar and bass notes and
		/// IsPartOfChordWithOffset start empty on the clone.
		/// </summary>
		public MusicNotationNote Clone(MusicNotationChord chord)
		{
			return new MusicNotationNote(chord)
			{
				Note = Note,
				Accidental = Accidental,
				Line = Line,
				OffsetX = OffsetX
			};
		}
	}
}
