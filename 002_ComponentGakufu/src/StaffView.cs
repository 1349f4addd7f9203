/*
 * Draws the given number of horizontal staff lines of the given width, starting at x, at y = i ×
 * spaceHeight. The thickness comes from the font's own SpaceHeight rather than the parameter.
 */
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu {
    public class StaffView : VectorGroup {
        public StaffView(MusicFont renderer, float x, float width, float spaceHeight, int lines) {
            float thickness = renderer.EngravingDefaults.StaffLineThickness * renderer.SpaceHeight;
            float lineSeparation = spaceHeight;

            for (int i = 0; i < lines; i++) {
                float y = i * lineSeparation;
                var line = VectorLine.Horizontal(new Vector2(x, y), new Vector2(x + width, y), thickness);
                Items.Add(line);
            }
        }
    }
}
