using Component_MusicXml;

namespace Component_Gakufu
{
	/// <summary>
	/// Layout information for a stave.
	/// </summary>
	public class StaffData
	{
		/// <summary>
		/// The clef sign of the staff.
		/// <para>This member should not be set after the <see cref="StaffData"/> has been added to the <see cref="PartsData"/>.</para>
		/// </summary>
		public ClefSign ClefSign;

		/// <summary>
		/// Gets a value indicating whether this instance has brackets.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance has brackets; otherwise, <c>false</c>.
		/// </value>
		public bool IsBracketed;

		/// <summary>
		/// the number of staff lines
		/// </summary>
		public int Lines;

		/// <summary>
		/// the index within the part
		/// </summary>
		public int LocalIndex;

		/// <summary>
		/// the index of the part this staff belongs to.
		/// </summary>
		public int Part;

		/// <summary>
		/// the space height (step between the lines)
		/// </summary>
		public float SpaceHeight;

		/// <summary>
		/// the vertical postion in pixels
		/// </summary>
		public float Y;

		/// <summary>
		/// vertical position in pixels of the bottom of the staff based on current ScorePage's ScaleFactor. Includes any modifications. Counting from the top.
		/// <para>This is the highest pitch, or closest to the beginning of the score, whichever you prefer.</para>
		/// </summary>
		public float Bottom
		{
			get { return Y + Height; }
		}

		/// <summary>
		/// calculated height of the staff lines in pixels based on current ScorePage's ScaleFactor.  Includes any modifications.
		/// </summary>
		/// <value>The height.</value>
		public float Height
		{
			// Lines - 1 gaps, for example 5 lines at space 10 give height 40.
			get { return SpaceHeight * (Lines - 1); }
		}

		/// <summary>
		/// vertical position in pixels of the middle of the staff based on current ScorePage's ScaleFactor. Includes any modifications. Counting from the top.
		/// </summary>
		/// <value>The middle.</value>
		public float Middle
		{
			get { return (Top + Bottom)/2; }
		}

		/// <summary>
		/// vertical position in pixels of the top of the staff based on current ScorePage's ScaleFactor. Includes any modifications. Counting from the top.
		/// <para>This is the lowest pitch, or closest to the bottom, whichever you prefer.</para>
		/// </summary>
		public float Top
		{
			get { return Y; }
		}

		public float Multiplier = 1;

		/// <summary>
		/// Returns the vertical position in pixels of a given line.
		/// </summary>
		public float LineToY(float line)
		{
			// Line numbers count up from the bottom, so line Lines maps to Top, and with 5 lines
			// line 1 maps to Top + 4 spaces.
			return Top + (Lines - line)*SpaceHeight;
		}

		/// <summary>
		/// Convert from a vertical postion in pixels to an exact line.
		/// </summary>
		public float YToLine(float y)
		{
			// This is the inverse of LineToY, and it is not rounded or clamped.
			return Lines - ((y - Top)/SpaceHeight);
		}

		/// <summary>
		/// Convert from a vertical postion in pixels to a line rounded to the nearest half.
		/// </summary>
		public float YToLineRound(float y)
		{
			// Doubling, rounding to the nearest whole number and halving gives the
			// nearest half line.
			return (float) System.Math.Round(YToLine(y)*2)/2f;
		}
	}
}
