/*
 * Builds and maintains a note's stem as a vertical line inserted at the front of the owning
 * NoteView's items, plus an optional flag sprite. The constructor makes a zero-length stem at the
 * notehead's right edge for direction 1 and at its left edge otherwise. CalculateDefaultLength
 * then sets the start from the outer head and moves the end to reach a minimum length counted in
 * staff lines. The EndY setter keeps the flag on the stem end. Tab notes use fixed x positions and
 * staff-relative y values instead of notehead offsets.
 */
using System.Collections.Generic;
using Component_MusicXml;
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu {
    public class StemView {
        public readonly VectorLine line;
        public readonly NoteView NoteView;
        public int Direction;
        readonly int flagCount;
        NoteheadView anchor;
        VectorSprite flag;
        NoteheadView tail;

        public StemView(NoteView noteView, NoteheadView notehead, int direction, int flagCount) {
            NoteView = noteView;
            Direction = direction;
            this.flagCount = flagCount;

            // The thickness is given in spaces, converted to drawing units, then scaled for grace
            // or cue sizing.
            float lineWidth = noteView.MusicFont.SpaceHeight * noteView.MusicFont.EngravingDefaults.StemThickness;
            lineWidth *= noteView.ScaleModifier;

            // The stroke is centred on its line, so half the width is kept inside the notehead
            // edge.
            float xOffset = Direction == 1 ?
                notehead.Size.x - lineWidth * 0.5f :
                lineWidth * 0.5f;

            var position = new Vector2(notehead.Position.x + xOffset, notehead.Position.y);
            line = VectorLine.Vertical(position, position, lineWidth);

            if (noteView.IsTab) {
                // Tab up-stems sit at x 18.5, the fret circle's centre; other stems have their
                // notehead offset multiplied by 8.65.
                line.Start.x = Direction != 1 ? line.Start.x + xOffset * 8.65f : 18.5f;
                line.End.x = Direction != 1 ? line.End.x + xOffset * 8.65f : 18.5f;
                line.Start.y = 0f;
                // Tab stems end 128 units beyond the staff, below it for down stems and above it
                // for up stems.
                EndY = Direction != 1 ? NoteView.Staff.Bottom + 128f : NoteView.Staff.Top - 128f;
            }

            NoteView.Items.Insert(0, line);

            if (this.flagCount > 0) {
                var sprite = NoteView.MusicFont.Flags.GetSprite(this.flagCount, Direction == 1);

                if (sprite != null) {
                    // Placed at line.End, which at this point equals the start; the EndY setter
                    // moves it once the length is known.
                    flag = new VectorSprite(
                        sprite,
                        line.End,
                        new Vector2(1f, 0.8f) * noteView.ScaleModifier);
                    flag.Position.x -= lineWidth * 0.5f;
                    NoteView.Items.Add(flag);
                }
            }
        }

        public float AnchorNoteY {
            // The anchor is null until CalculateDefaultLength has run.
            get { return anchor.Position.y; }
        }

        public Vector2 End {
            get { return line.End; }
        }

        public float EndY {
            get { return line.End.y; }
            set {
                line.End.y = value;

                if (flag != null) {
                    flag.Position.y = line.End.y;
                }
            }
        }

        public float Length {
            get { return Mathf.Abs(line.Start.y - line.End.y); }
        }

        public Vector2 Start {
            get { return line.Start; }
        }

        public void AddSlash() {
            // The slash crosses the stem near its end, with a different start for beamed notes. It
            // follows the stem's direction for 28 units and is then widened 17 units on each side.
            float xHeadStart = NoteView.Beamed ? 6f : 4f;
            float yHeadStart = NoteView.Beamed ? -6f : 6f;
            var a = (Start - End).normalized;
            var headStart = End;
            headStart.x += xHeadStart;
            headStart.y += yHeadStart * a.y;
            var headEnd = headStart + a * 28f;
            headEnd.x -= 17f;
            headStart.x += 17f;
            var slash = VectorLine.Regular(headEnd, headStart, 4.5f);
            NoteView.Items.Add(slash);
        }

        public void CalculateDefaultLength(List<NoteheadView> noteheads) {
            if (noteheads.Count == 0) {
                return;
            }

            // Direction 0 means no stem, so the length is left as it is.
            if (Direction == 0) {
                return;
            }

            var head0 = noteheads[0];
            var head1 = noteheads[noteheads.Count - 1];
            // The stem starts at the tail head (first for up, last for down) and its length is
            // measured from the anchor head at the other end.
            tail = Direction != 1 ? head1 : head0;

            if (noteheads[0].NoteView.IsTab) {
                float offsetY = 0f;

                if (Direction != 1) {
                    // On tab the start sits 32 units outside the staff, or 80 units for breves.
                    offsetY = NoteView.NoteType != NoteTypeValue.Breve ? NoteView.Staff.Bottom + 32f : NoteView.Staff.Bottom + 80f;
                } 
                else {
                    offsetY = NoteView.NoteType != NoteTypeValue.Breve ? NoteView.Staff.Top - 32f : NoteView.Staff.Top - 80f;
                }

                line.Start.y = offsetY;
            }
            else {
                // The font's offsets are fractions of the head's size and are signed by the
                // direction.
                float offsetY = Direction == 1 ? tail.NoteheadStemUpOffsetY : tail.NoteheadStemDownOffsetY;
                line.Start.y = tail.Position.y + offsetY * tail.Size.y * Direction;

                if (!Mathf.Approximately(tail.NoteheadStemOffsetX, 0f)) {
                    float offsetX = tail.NoteheadStemOffsetX * tail.Size.x * Direction;
                    line.Start.x += offsetX;
                    line.End.x += offsetX;
                }
            }

            anchor = Direction == 1 ? head1 : head0;
            float anchorLine = anchor.Line;

            // Compute a minimum distance
            float distance = 3.5f;
            bool adjust = false;
            int yLines = anchor.Staff.Lines;
            // For a five-line staff this gives 3, the middle line.
            float halfLine = yLines * 0.5f + 0.5f;

            bool isGraceOrCue = NoteView.IsGrace || NoteView.IsCue;

            if (yLines == 5 && !isGraceOrCue) {
                if ((Direction == 1 && anchorLine > halfLine - 0.75f) ||
                    (Direction == -1 && anchorLine < halfLine - 0.75f)) {
                    if (Mathf.Clamp(Mathf.Abs(anchorLine - halfLine) / halfLine, 0f, 1f) > 0.3f) {
                        distance = 2.5f;
                    }
                    else {
                        distance = 3f;
                    }

                    adjust = true;
                }
            }

            // Grows in half-line steps until it clears the base length plus half a line per flag
            // or tremolo. For example, 3 flags without adjustment raise 3.5 to 4.
            while (distance < (adjust ? 2f : 2.5f) + Mathf.Max(flagCount, NoteView.TremoloCount) * 0.5f) {
                distance += 0.5f;
            }

            if (isGraceOrCue) {
                // Grace and cue stems are shortened to about 57 % of the length.
                distance *= 0.5714286f;
            }

            // A rest anchor overrides all of the above with 2.5.
            if (anchor.NoteView.IsRest) {
                distance = 2.5f;
            }

            float target = anchorLine + Direction * distance;

            if (yLines == 5 && !NoteView.IsGrace) {
                if (Direction == 1 && target < halfLine) {
                    target = Mathf.RoundToInt(halfLine);
                }

                else if (Direction == -1 && target > halfLine) {
                    target = Mathf.RoundToInt(halfLine);
                }
            }

            // The length is measured against the current end, so the step below moves the end
            // rather than setting it outright.
            float minLength = anchor.Staff.LineToY(target) - EndY;

            // Tab adds 0 and keeps the end set in the constructor; otherwise the y distance is
            // divided by the staff's Multiplier.
            float finalLength = NoteView.IsTab ? 0f : minLength / anchor.Staff.Multiplier;
            EndY += finalLength;
        }

        public void RemoveFlag() {
            // Also clears the field so that later EndY changes skip the flag.
            if (flag != null) {
                NoteView.Items.Remove(flag);
                flag = null;
            }
        }
    }
}
