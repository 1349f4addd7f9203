/*
 * Builds the text glyph for one accidental from the music font's accidental table, optionally
 * wrapped in parentheses, left aligned and vertically centred on its anchor. The second
 * constructor takes a numeric alter, converts it with FromAlter and never adds parentheses.
 */
using Component_MusicXml;
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu
{
    public class AccidentalView : VectorText
    {
        /// <summary>
        /// Kept so column layout can compare accidentals drawn at the same height and drop a
        /// repeated value.
        /// </summary>
        public readonly AccidentalValue Value;

        /// <summary>
        /// Column layout reads its Left edge, Position and NoteView to place this accidental or
        /// remove it.
        /// </summary>
        public NoteheadView Notehead;

        public AccidentalView(MusicFont renderer, AccidentalValue accidentalValue, bool parentheses, float scale = 1)
            : base(
                renderer.Accidentals.Font,
                GetText(renderer, accidentalValue, parentheses),
                scale,
                TextAlignment.Left,
                VerticalTextAlignment.Center)
        {
            Value = accidentalValue;
        }

        public AccidentalView(MusicFont renderer, int alter, float scale = 1) : this(
            renderer,
            alter.FromAlter(),
            false,
            scale)
        {
        }

        private static string GetText(
            MusicFont renderer,
            AccidentalValue accidentalValue,
            bool parentheses)
        {
            var text = renderer.Accidentals.GetText(accidentalValue);
            // A null or empty glyph is returned unchanged, so parentheses never appear around
            // nothing.
            if (string.IsNullOrEmpty(text)) return text;
            if (parentheses) text = "(" + text + ")";
            return text;
        }
    }
}
