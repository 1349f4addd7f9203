/*
 * Returns a text's preferred width under a label's font settings at the label's current rect size,
 * multiplied by scaleFactor.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Component_MusicView.Viewer
{
    public static class TextMeasurements
    {
        public static float Get(Text label, string text, float scaleFactor)
        {
            var generator = new TextGenerator();
            var settings = label.GetGenerationSettings(label.GetComponent<RectTransform>().rect.size);
            var width = generator.GetPreferredWidth(text, settings);

            // A preferred width of 40 with scaleFactor 1.5 returns 60.
            var textWidth = width * scaleFactor;

            return textWidth;
        }
    }
}
