/*
 * Builds a barline from one or two vertical strokes plus optional repeat dots. At a system start a
 * single barline runs from the first staff's top to the last staff's bottom; elsewhere one barline
 * is drawn per staff group. Once the strokes are sized, one repeat dot per staff is placed beside
 * them, then the group is resized and left-aligned. OffsetLeft and OffsetRight hold half-widths of
 * the strokes from the last RenderBarline call that drew anything.
 */
using Component_MusicXml;
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu {
    public class BarlineView : VectorGroup {
        public readonly BarStyle BarStyle;
        public readonly bool HasDots;

        public BarlineView(MusicFont musicFont, BarStyle barStyle, Repeat repeat, PartsData staves, bool isSystemStart) {
            BarStyle = barStyle;
            // True for any repeat, forward or backward.
            HasDots = repeat != null;

            if (isSystemStart) {
                float top = staves[0].Top;
                float bottom = staves[staves.Count - 1].Bottom;

                // Extend bar lines for single lines
                if (staves[0].Lines == 1) {
                    // A one-line staff has no height, so the span is pushed out by one space to
                    // stay visible.
                    top -= musicFont.SpaceHeight;
                }

                if (staves[staves.Count - 1].Lines == 1) {
                    bottom += musicFont.SpaceHeight;
                }

                RenderBarline(musicFont, barStyle, top, bottom);
            }
            else {
                // Each group covers Count staves starting at index Offset, so bars break between
                // groups.
                foreach (var group in staves.Groups) {
                    float groupTop = staves[group.Offset].Top;
                    float groupBottom = staves[group.Offset + group.Count - 1].Bottom;
                    RenderBarline(musicFont, barStyle, groupTop, groupBottom);
                }
            }

            SizeToFit();
            // The engraving default is in spaces; multiplying by SpaceHeight converts it to
            // drawing units.
            float dotSeparation = musicFont.EngravingDefaults.RepeatBarlineDotSeparation * musicFont.SpaceHeight;
            CreateRepeatDotsIfNeeded(repeat, staves, musicFont, dotSeparation);
        }

        public float OffsetLeft { get; private set; }

        public float OffsetRight { get; private set; }

        void CreateRepeatDotsIfNeeded(Repeat repeat, PartsData staves, MusicFont musicFont, float dotSeparation) {
            if (repeat == null) {
                return;
            }

            // Size.x here is the width of the strokes alone, because SizeToFit ran before any dots
            // were added.
            float barlineWidth = Size.x;
            var sprite = musicFont.Dots.RepeatSprite;
            float dotWidth = sprite.GetSize().x;

            // Forward repeats put the dots right of the strokes. Backward repeats put them left of
            // x 0 by the separation plus one dot width.
            float dotsX = repeat.Direction == BackwardForward.Forward ?
                barlineWidth + dotSeparation :
                -dotSeparation - dotWidth;

            for (int i = 0; i < staves.Count; i++) {
                var staff = staves[i];
                // Each dot is centred vertically on its own staff.
                float dotsY = (staff.Top + staff.Bottom) * 0.5f;

                var dot = new VectorSprite(sprite, new Vector2(dotsX, dotsY));
                Items.Add(dot);
            }

            SizeToFit();
            // Backward dots sit at negative x, so the group is realigned after resizing.
            AlignLeft();
        }

        void RenderBarline(MusicFont renderer, BarStyle barStyle, float top, float bottom) {
            // A zero-height span, such as a one-line group, is widened by one space each way.
            if (Mathf.Approximately(top, bottom)) {
                top -= renderer.SpaceHeight;
                bottom += renderer.SpaceHeight;
            }

            // Extend bar lines to align with staff lines
            top -= renderer.SpaceHeight * renderer.EngravingDefaults.StaffLineThickness * 0.5f;
            bottom += renderer.SpaceHeight * renderer.EngravingDefaults.StaffLineThickness * 0.5f;

            var topPos = new Vector2(0f, top);
            var bottomPos = new Vector2(0f, bottom);

            var md = renderer;
            float thinWidth = md.EngravingDefaults.ThinBarlineThickness * md.SpaceHeight;
            float thickWidth = md.EngravingDefaults.ThickBarlineThickness * md.SpaceHeight;
            float separation = md.EngravingDefaults.BarlineSeparation * md.SpaceHeight;

            int leftStyle, rightStyle;
            // Codes 2 and 1 draw a thick or thin stroke; any other code draws nothing on that
            // side.
            barStyle.GetLeftRight(out leftStyle, out rightStyle);

            // The second stroke starts after the separation plus the first stroke's width. For
            // example, with separation 4 and a thin left stroke of width 2, x becomes 6 and a
            // thick right stroke of width 6 is centred at 9.
            var x = new Vector2(separation, 0f);

            if (leftStyle == 2) {
                var offset = new Vector2(thickWidth / 2, 0f);
                Items.Add(VectorLine.Vertical(topPos + offset, bottomPos + offset, thickWidth));
                x.x += thickWidth;
                // Strokes are drawn at their centre line, so both offsets start as this stroke's
                // half-width.
                OffsetLeft = thickWidth * 0.5f;
                OffsetRight = OffsetLeft;
            }
            else if (leftStyle == 1) {
                var offset = new Vector2(thinWidth / 2, 0f);
                Items.Add(VectorLine.Vertical(topPos + offset, bottomPos + offset, thinWidth));
                x.x += thinWidth;
                OffsetLeft = thinWidth * 0.5f;
                OffsetRight = OffsetLeft;
            }
            else {
                // With no left stroke nothing is drawn, the right style is ignored and the offsets
                // keep their earlier values.
                return;
            }

            if (rightStyle == 2) {
                var offset = new Vector2(thickWidth / 2, 0f);
                Items.Add(VectorLine.Vertical(topPos + x + offset, bottomPos + x + offset, thickWidth));
                // Only the right offset changes when a second stroke exists.
                OffsetRight = thickWidth * 0.5f;
            }
            else if (rightStyle == 1) {
                var offset = new Vector2(thinWidth / 2, 0f);
                Items.Add(VectorLine.Vertical(topPos + x + offset, bottomPos + x + offset, thinWidth));
                OffsetRight = thinWidth * 0.5f;
            }
        }
    }
}
