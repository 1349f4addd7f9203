/*
 * Draws a pair of parenthesis sprites around every notehead of each note whose ParenthesesRequest
 * is set, adding them to the measure canvas.
 */
using UnityEngine;
using Component_Vector;

namespace Component_Gakufu
{
    /**
     * Handles rendering of parentheses that surround noteheads.
     */

    public static class ParenthesesRenderer
    {
        public static void Render(ScoreView scoreView, MusicFont musicFont)
        {
            foreach (MeasureView measureView in scoreView.Measures)
            {
                foreach (MeasureColumnView columnView in measureView.Columns)
                {
                    foreach (NoteView noteView in columnView.Notes)
                    {
                        if (noteView.ParenthesesRequest)
                        {
                            foreach (NoteheadView noteheadView in noteView.Noteheads)
                            {
                                RenderParentheses(noteheadView, musicFont);
                            }
                        }
                    }
                }
            }
        }

        private static void RenderParentheses(NoteheadView noteheadView, MusicFont musicFont)
        {
            NoteView noteView = noteheadView.NoteView;
            MeasureView measureView = noteView.MeasureView;

            Sprite spriteLeft = musicFont.Noteheads.ParenthesisLeftSprite;
            Sprite spriteRight = musicFont.Noteheads.ParenthesisRightSprite;
            // Both sprites start at the note's measure position at this notehead's height; spacing
            // uses the note's widths, so every notehead of a chord gets the same x pair.
            Vector2 position = noteView.Column.Position + noteView.Position + new Vector2(0f, noteheadView.Position.y);

            VectorSprite vectorSpriteLeft = new VectorSprite(spriteLeft, position);
            VectorSprite vectorSpriteRight = new VectorSprite(spriteRight, position);

            // Gap of one eighth of a space, 2.5 for SpaceHeight 20; the left sprite also moves by
            // its own width so its right edge ends at the gap.
            float offset = musicFont.SpaceHeight * 0.125f;
            vectorSpriteLeft.Position.x -= noteView.LeftWidth + vectorSpriteLeft.Size.x + offset;
            vectorSpriteRight.Position.x += noteView.RightWidth + offset;

            measureView.VectorCanvas.Add(vectorSpriteLeft);
            measureView.VectorCanvas.Add(vectorSpriteRight);
        }
    }
}
