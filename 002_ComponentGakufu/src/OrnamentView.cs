/*
 * Wraps an ornament sprite chosen from the font, either by mordent, by turn or by a direction
 * string; the first two use fixed scales of 0.7 and 0.9, while the string form takes its scale and
 * anchor from the caller.
 */
using Component_MusicXml;
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu
{
	public class OrnamentView : VectorSprite
	{
		public OrnamentView(MusicFont musicFont, Mordent mordent) : base(musicFont.Ornaments.GetSprite(mordent), Vector2.zero, 0.7f)
		{
		}

		public OrnamentView(MusicFont musicFont, string otherDirection, float scale, Vector2 anchor) : base(musicFont.Ornaments.GetSprite(otherDirection), Vector2.zero, scale, anchor)
		{
		}

		public OrnamentView(MusicFont musicFont, HorizontalTurn horizontalTurn) : base(musicFont.Ornaments.GetSprite(horizontalTurn), Vector2.zero, 0.9f)
		{
		}
	}
}
