/*
 * Builds a clef graphic from the font's clef sprites, optionally with a small octave number, as
 * one group sized to its contents. The constructor adds the clef sprite at the origin, then the
 * number placed against the clef's top or bottom edge, then calls SizeToFit so the group's bounds
 * cover both. UpdatePosition is called separately to set the vertical placement from the staff.
 */
using Component_MusicXml;
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu
{
	public class ClefView : VectorGroup
	{
		/// <summary>
		/// Scale for small clefs, two thirds of full size; the octave number uses the same scale as
		/// the clef.
		/// </summary>
		private const float SmallScale = 0.6666667f;

		private enum OctaveNumberSide
		{
			Top,
			Bottom,
		}

		public ClefView(MusicFont musicFont, ClefSign clefSign, int staffLines, int octave, bool small)
		{
			// The sprite depends on both the sign and the number of staff lines.
			var clef = musicFont.Clefs.GetSprite(clefSign, staffLines);

			var scale = small
					? SmallScale
					: 1f;
			var vectorSprite = new VectorSprite(clef, Vector2.zero, scale);
			this.Items.Add(vectorSprite);

			// The clef sprite must already be added and sized, because the octave number's
			// placement reads its Size, Top and Bottom.
			this.AddOctaveNumberIfNeeded(musicFont, clefSign, octave, vectorSprite, scale);

			this.SizeToFit();
		}

		public void UpdatePosition(ClefSign clefSign, StaffData staffData, int line)
		{
			// G and drum clefs are centred on the staff's middle and ignore the line argument;
			// every other sign is placed on the given line.
			if (clefSign == ClefSign.GClef || clefSign == ClefSign.DrumClef)
			{
				this.Position.y = staffData.Middle;
			}
			else
			{
				this.Position.y = staffData.LineToY(line);
			}
		}

		/// <summary>
		/// Gives the number's x position as a fraction of the clef width; for example a top number
		/// on an F clef 30 wide sits at x = 12, while a bottom number on the same clef sits at x =
		/// 4.5.
		/// </summary>
		private static float GetHorizontalOffset(ClefSign clefSign, OctaveNumberSide side)
		{
			if (side == OctaveNumberSide.Top)
			{
				return clefSign == ClefSign.TabClef
						? 0.68f
						: (clefSign == ClefSign.FClef
								? 0.4f
								: (clefSign == ClefSign.PercussionClef ? 0.52f : 0.5f));
			}

			return clefSign == ClefSign.FClef
					? 0.15f
					: (clefSign == ClefSign.PercussionClef ? 0.52f : 0.5f);
		}

		private void AddOctaveNumberIfNeeded(MusicFont musicFont, ClefSign clefSign, int octave, VectorSprite clefVectorSprite, float clefScale)
		{
			Sprite octaveSprite = null;
			// Only an absolute octave of 1 or 2 gets a number; 0 or anything above 2 adds nothing,
			// and the sign of the octave only picks the side.
			var absOctave = Mathf.Abs(octave);
			if (absOctave == 2)
			{
				octaveSprite = musicFont.Clefs.FifteenSprite;
			}
			else if (absOctave == 1)
			{
				octaveSprite = musicFont.Clefs.EightSprite;
			}

			if (octaveSprite != null)
			{
				this.AddOctaveSprite(
						clefSign,
						clefVectorSprite,
						octaveSprite,
						octave > 0 ? OctaveNumberSide.Top : OctaveNumberSide.Bottom,
						clefScale);
			}
		}

		private void AddOctaveSprite(ClefSign clefSign, VectorSprite clefGraphic, Sprite octaveSprite, OctaveNumberSide side, float scale)
		{
			var horizontal = GetHorizontalOffset(clefSign, side);
			var vectorSprite = new VectorSprite(octaveSprite, new Vector2(clefGraphic.Size.x * horizontal, 0), scale);
			if (side == OctaveNumberSide.Top)
			{
				// A top number is centred half its own height below the clef's top edge, so it
				// overlaps the clef rather than sitting on it.
				vectorSprite.Position.y = -vectorSprite.Size.y / 2 + clefGraphic.Top;
			}
			else
			{
				vectorSprite.Position.y = vectorSprite.Size.y / 2 + clefGraphic.Bottom;
			}

			this.Items.Add(vectorSprite);
		}
	}
}
