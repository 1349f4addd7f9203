/*
 * Draws a key signature as a row of sharp, flat or natural sprites. The fifths count is transposed
 * first, and the previous key is transposed the same way; a natural row cancelling that previous
 * key is drawn when the new key has no accidentals.
 */
using Component_MusicXml;
using Component_Vector;
using UnityEngine;

using KeyExtensions = Component_MusicXml.KeyExtensions;

namespace Component_Gakufu
{
	public class KeySignatureView : VectorGroup
	{
		public KeySignatureView(MusicFont renderer, int fifths, Clef clef, int? previousFifths, int transpose)
		{
            fifths = KeyExtensions.Transpose(fifths, transpose);
			// With no accidentals and no previous key there is nothing to draw, and the group
			// stays empty without SizeToFit.
			if (fifths == 0 && !previousFifths.HasValue)
			{
				return;
			}

			var prev = KeyExtensions.Transpose(previousFifths ?? 0, transpose);
			var accidentalSprite = GetAccidentalSprite(renderer, fifths);
			
			var indexes = KeyExtensions.GetTarget(clef.Sign,clef.LineOrDefault(), fifths, prev);
			if (indexes == null)
			{
				return;
			}

			// Naturals are spaced 6 apart and sharps or flats 2 apart, on top of the sprite width.
			var xGap = fifths == 0 ? 6 : 2;
			var spacing = SpriteHelper.GetSize(accidentalSprite).x + xGap;
			// For naturals the count comes from the previous key, so cancelling three flats draws
			// three naturals; the count never exceeds seven.
			var count = Mathf.Clamp(Mathf.Abs(fifths == 0 ? prev : fifths), 0, 7);
			for (var i = 0; i < count; i++)
			{
				var sprite = new VectorSprite(accidentalSprite, new Vector2(i * spacing, 0));
				// Each index is a staff step counted against 5, so index 5 gives y = 0 and index 3
				// gives y = 2 spaces.
				sprite.Position.y = (5 - indexes[i]) * renderer.SpaceHeight;

				this.Items.Add(sprite);
			}

			this.SizeToFit();
		}

		private static Sprite GetAccidentalSprite(MusicFont renderer, int fifths)
		{
			if (fifths == 0)
			{
				return renderer.Accidentals.NaturalSprite;
			}

			if(fifths > 0)
			{
				return renderer.Accidentals.SharpSprite;
			}

			return renderer.Accidentals.FlatSprite;
		}
	}
}
