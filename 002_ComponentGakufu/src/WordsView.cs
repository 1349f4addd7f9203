/*
 * Builds a text label in the educational font at scale 0.45. It adds a four-line box when the
 * enclosure is rectangle or square, while other enclosure shapes show only the text. IsWords
 * decides whether a text counts as words: any non-empty text that is not a metric modulation.
 */
using System;
using Component_MusicXml;
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu
{
    public class WordsView : VectorGroup
    {
        private const float Scale = 0.45f;

        public WordsView(MusicFont musicFont, string text, EnclosureShape? enclosure)
        {
            var label = new VectorText(musicFont.EducationalFont, text, Scale);
            
            Items.Add(label);

            if (enclosure.HasValue)
            {
                if (enclosure.Value == EnclosureShape.rectangle || enclosure.Value == EnclosureShape.square)
                {
                    AddRectangleEnclosure(musicFont, label);
                }
            }
            
            SizeToFit();
        }

        /// <summary>
        /// Detects whether the given text is a words (verbal markings).
        /// </summary>
        public static bool IsWords(string text)
        {
            // Text that contains "=" together with "qaa" or "qs" counts as a metric modulation,
            // not words.
            if (string.IsNullOrEmpty(text) || IsMetricModulation(text))
            {
                return false;
            }

            // The text is already known to be non-empty here, so this always returns true.
            return !string.IsNullOrEmpty(text);
        }

        private static bool IsMetricModulation(string text)
        {
            if (!text.Contains("="))
            {
                return false;
            }

            return text.Contains("qaa") || text.Contains("qs");
        }

        private void AddRectangleEnclosure(MusicFont musicFont, VectorItem item)
        {
            var thickness = 4f;

            // The box sits 10 units outside the label's extents on every side. Left and top
            // extents are negated because they lie on the negative side of the label's origin.
            var topLeft = new Vector2(-item.LeftWidth - 10, -item.TopHeight - 10);
            var topRight = new Vector2(item.RightWidth + 10, -item.TopHeight - 10);
            var bottomLeft = new Vector2(-item.LeftWidth - 10, item.BottomHeight + 10);
            var bottomRight = new Vector2(item.RightWidth + 10, item.BottomHeight + 10);

            // The vertical sides move half a thickness inward, 2 units for the 4-unit thickness.
            // Left adds the offset and right subtracts it.
            var thicknessOffset = new Vector2(thickness*0.5f, 0);

            Items.Add(VectorLine.Horizontal(topLeft, topRight, thickness));
            Items.Add(VectorLine.Horizontal(bottomLeft, bottomRight, thickness));
            Items.Add(VectorLine.Vertical(topLeft + thicknessOffset, bottomLeft + thicknessOffset, thickness));
            Items.Add(VectorLine.Vertical(topRight - thicknessOffset, bottomRight - thicknessOffset, thickness));

        }
    }
}
