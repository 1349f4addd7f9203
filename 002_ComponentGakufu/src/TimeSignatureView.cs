/*
 * Draws a time signature either as two number rows centred on each other or, for a symbol other
 * than Normal, as a single sprite.
 */
using Component_MusicXml;
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu
{
    public class TimeSignatureView : VectorGroup
    {
        public TimeSignatureView(
            MusicFont renderer,
            string numerator,
            string denominator,
            TimeSymbol? timeSymbol)
        {
            // A null or Normal symbol draws the numbers as text.
            if (!timeSymbol.HasValue || timeSymbol == TimeSymbol.Normal)
            {
                var font = renderer.TimeSignature.Font;
                var staffSpace = renderer.SpaceHeight;
                var numeratorWidth = font.MeasureText(numerator);
                var denominatorWidth = font.MeasureText(denominator);
                // The narrower row is indented by half the width difference. Example: numerator 20
                // wide and denominator 30 wide give 5 and 0.
                var numeratorPadding = Mathf.Max(0, (denominatorWidth - numeratorWidth) / 2);
                var denominatorPadding = Mathf.Max(0, (numeratorWidth - denominatorWidth) / 2);

                // Numerator sits one staff space above the anchor and denominator one below, both
                // vertically centred.
                Items.Add(
                    new VectorText(font, numerator, 1, TextAlignment.Left, VerticalTextAlignment.Center)
                    {
                        Position = new Vector2(numeratorPadding, -staffSpace)
                    });
                Items.Add(
                    new VectorText(font, denominator, 1, TextAlignment.Left, VerticalTextAlignment.Center)
                    {
                        Position = new Vector2(denominatorPadding, staffSpace)
                    });
            }
            else
            {
                // Every other symbol draws the font's sprite for that symbol at the origin.
                var sprite = renderer.TimeSignature.GetSprite(timeSymbol);
                Items.Add(new VectorSprite(sprite, Vector2.zero));
            }
        }
    }
}
