/*
 * Gathers slur start, continue and stop marks notehead by notehead, then draws each finished slur
 * as a cubic Bézier that may span measures. AddIfNeeded must see noteheads in reading order: open
 * slurs wait in a registry keyed by part and slur number, notes between start and stop are
 * appended, and a stop moves the slur to the drawn list. Render derives ends from the first and
 * last notes and collision points from inner notes, and CreateSlurView builds each curve piece.
 * Clear resets both collections.
 */
using System.Collections.Generic;
using UnityEngine;
using Component_MusicXml;
using Component_Vector;

namespace Component_Gakufu
{
    public class SlursRenderer
    {
        /// <summary>
        /// direction (+1 or -1) picks the side the curve bows toward; height is the control arm
        /// length before scaling.
        /// </summary>
        public static VectorBezier CreateSlurView(Vector2 start, Vector2 end, int direction, float height, float thickness, IEnumerable<Vector2> collisionPoints = null)
        {
            Vector2 difference = end - start;
            float distance = difference.magnitude;
            difference.Normalize();

            const float modifierThreshold = .4f;
            // Perpendicular to the chord: rightward (1,0) with direction -1 gives (0,-1). Each arm
            // then tilts 40% toward the other end.
            Vector2 def = new Vector2(-difference.y * direction, difference.x * direction);
            Vector2 defStart = Vector2.Lerp(def, difference, modifierThreshold).normalized;
            Vector2 defEnd = Vector2.Lerp(def, -difference, modifierThreshold).normalized;

            float slurHeightScale = ScaleSlurHeight(distance, height);

            Vector2 p2 = start + (defStart * height * slurHeightScale);
            Vector2 p3 = end + (defEnd * height * slurHeightScale);

            // Control points stay within the start and end x so short slurs do not loop back.
            if (p2.x < start.x)
            {
                p2.x = start.x;
            }
            if (p3.x > end.x)
            {
                p3.x = end.x;
            }

            if (collisionPoints != null)
            {
                BezierHelper.Collision(ref p2, ref p3, collisionPoints, -direction);
            }

            VectorBezier slurView = new VectorBezier(start, p2, p3, end, thickness);
            // Slurs shorter than their height get the thinner profile, peaking at 0.625 instead of
            // 1.
            if (distance < height)
            {
                slurView.ThicknessModifier = ThicknessModifierSmall;
            }
            else
            {
                slurView.ThicknessModifier = ThicknessModifierRegular;
            }

            return slurView;
        }

        public void AddIfNeeded(NoteheadView noteheadView)
        {
            Note note = noteheadView.Note;
            int staffIndex = noteheadView.StaffIndex;
            int partIndex = noteheadView.NoteView.Part;

            bool slurContains = false;
            if (note.Notations != null)
            {
                foreach (Notations notations in note.Notations)
                {
                    if (notations.Values != null)
                    {
                        foreach (var val in notations.Values)
                        {
                            Slur slur = val as Slur;
                            if (slur != null)
                            {
                                // The key ignores the staff, so only part and slur number identify
                                // an open slur.
                                string key = CalculateKey(partIndex, staffIndex, slur);
                                Add(key, noteheadView, partIndex, staffIndex, slur.Type, slur.Orientation);
                                slurContains = true;
                            }
                        }
                    }
                }
            }

            // If this notehead does not have a slur specific to it, but there's a slur detected it indicates
            // that this is a middle note between the first and last note, so Add it anyway.
            if (!slurContains && registry.Count > 0)
            {
                foreach (KeyValuePair<string, SlurData> keyValue in registry)
                {
                    // Only open slurs of the same part and staff take the note, and rests are
                    // skipped; every notehead of a chord arrives here with the same NoteView.
                    if (keyValue.Value.PartIndex == partIndex && keyValue.Value.StaffIndex == staffIndex && !noteheadView.NoteView.IsRest)
                    {
                        keyValue.Value.Add(noteheadView.NoteView);
                    }
                }
            }
        }

        private static string CalculateKey(int partIndex, int staffIndex, Slur slur)
        {
            int number = slur.Number;
            return partIndex + "_" + number;
        }

        private class SlurData
        {
            public int PartIndex;
            public int StaffIndex;
            public OverUnder? Orientation;
            public readonly List<NoteView> Notes = new List<NoteView>();

            /// <summary>
            /// Ignores a NoteView already listed, so a chord counts once.
            /// </summary>
            public void Add(NoteView noteView)
            {
                if (!Notes.Contains(noteView))
                {
                    Notes.Add(noteView);
                }
            }
        }

        /// <summary>
        /// Start always opens a fresh slur, replacing one open under the key; Continue and Stop
        /// with nothing open are ignored. Stop adds its note, moves the slur to slurs and frees the
        /// key.
        /// </summary>
        private void Add(string key, NoteheadView note, int partIndex, int staffIndex, StartStopContinue slurType, OverUnder? orientation)
        {
            bool keyContained = registry.ContainsKey(key);
            if (slurType == StartStopContinue.Start)
            {
                SlurData slurData = new SlurData();
                slurData.PartIndex = partIndex;
                slurData.StaffIndex = staffIndex;
                slurData.Add(note.NoteView);
                slurData.Orientation = orientation;
                registry[key] = slurData;
                return;
            }
            if (slurType == StartStopContinue.Continue)
            {
                if (keyContained)
                {
                    registry[key].Add(note.NoteView);
                    return;
                }
            }
            else if (slurType == StartStopContinue.Stop)
            {
                if (keyContained)
                {
                    SlurData slurData = registry[key];
                    slurData.Add(note.NoteView);
                    slurs.Add(slurData);
                    registry.Remove(key);
                }
            }
        }

        public void Clear()
        {
            registry.Clear();
            slurs.Clear();
        }

        /// <summary>
        /// Each slur holds at least its start note; if start and stop are one note, both ends sit
        /// on it.
        /// </summary>
        public void Render(MusicFont font)
        {
            foreach (SlurData data in slurs)
            {
                NoteView noteView1 = data.Notes[0];
                NoteView noteView2 = data.Notes[data.Notes.Count - 1];

                bool contains = noteView1.IsGrace || noteView2.IsGrace;

                Vector2 end1 = noteView1.Position + noteView1.Column.Position;
                Vector2 end2 = noteView2.Position + noteView2.Column.Position;

                // RenderPoint defaults to middle, move points to the edges
                const float offsetFromHalf = 4f;
                // Ends move 4 units inward before the notehead offset below.
                end1.x += offsetFromHalf;
                end2.x -= offsetFromHalf;

                // Over gives 1, Under -1, and no orientation means over.
                int slurDirection;
                if (data.Orientation != null)
                {
                    slurDirection = data.Orientation.Value == OverUnder.Over ? 1 : -1;
                }
                else
                {
                    slurDirection = 1;
                }

                int noteDirection1 = noteView1.Direction;
                int noteDirection2 = noteView2.Direction;

                float horizontalOffset1 = 0f;
                float horizontalOffset2 = 0f;
                // Over a stem-up note the end sits at the notehead's right edge, else its middle;
                // under a stem-up note at its middle, else its left edge.
                if (slurDirection == 1)
                {
                    horizontalOffset1 = noteDirection1 == 1 ? 1f : 0.5f;
                    horizontalOffset2 = noteDirection2 == 1 ? 1f : 0.5f;
                }
                else
                {
                    horizontalOffset1 = noteDirection1 == 1 ? 0.5f : 0f;
                    horizontalOffset2 = noteDirection2 == 1 ? 0.5f : 0f;
                }

                end1.x += noteView1.NoteheadWidth * horizontalOffset1;
                end2.x += noteView2.NoteheadWidth * horizontalOffset2;

                // If either end is a grace note, both ends attach without stems; otherwise the
                // stem extent counts.
                if (contains)
                {
                    if (slurDirection == 1)
                    {
                        end1.y = noteView1.TopWithoutStem;
                        end2.y = noteView2.TopWithoutStem;
                    }
                    else
                    {
                        end1.y = noteView1.BottomWithoutStem;
                        end2.y = noteView2.BottomWithoutStem;
                    }
                }
                else
                {
                    if (slurDirection == 1)
                    {
                        end1.y = noteView1.TopWithStem;
                        end2.y = noteView2.TopWithStem;
                    }
                    else
                    {
                        end1.y = noteView1.BottomWithStem;
                        end2.y = noteView2.BottomWithStem;
                    }
                }


                float yModifier = font.SpaceHeight * 0.35f;
                // Moves ends 0.35 spaces away from the notes: toward smaller y for an over slur,
                // as y grows downward.
                end1.y += yModifier * -slurDirection;
                end2.y += yModifier * -slurDirection;

                List<Vector2> collisionPoints = null;
                // Inner notes give collision points at their top or bottom, offset the same way;
                // two-note slurs have none.
                if (data.Notes.Count >= 3)
                {
                    collisionPoints = new List<Vector2>();
                    for (int i = 1; i < data.Notes.Count - 1; i++)
                    {
                        NoteView noteView = data.Notes[i];
                        Vector2 point = noteView.Position + noteView.Column.Position;
                        point.y = slurDirection == 1 ? noteView.Top : noteView.Bottom;
                        point.y += yModifier * -slurDirection;
                        collisionPoints.Add(point);
                    }
                }

                float height = font.SpaceHeight * 2.5f;
                float thickness = font.SpaceHeight * font.EngravingDefaults.SlurMidpointThickness;

                // Each callback piece is drawn with -slurDirection, so an over slur bows toward
                // smaller y, and its larger x goes to UpdateExtraWidth.
                MeasureView.RenderMultiMeasureSpan(
                    noteView1.MeasureView, end1, noteView2.MeasureView, end2, -font.SpaceHeight * 1f, -font.SpaceHeight * 0.5f, (m, s, e, i, c) =>
                {
                    VectorBezier slurView = CreateSlurView(s, e, -slurDirection, height, thickness, collisionPoints);
                    slurView.Sprite = font.AntiAliasLineSprite;
                    m.VectorCanvas.Add(slurView);
                    m.UpdateExtraWidth(Mathf.Max(s.x, e.x));
                });
            }
        }

        private readonly Dictionary<string, SlurData> registry = new Dictionary<string, SlurData>();
        private readonly List<SlurData> slurs = new List<SlurData>();

        /// <summary>
        /// Maps chord length to a factor from 0.15 to 1; the second argument is the arm length.
        /// With height 50, min 12.5 and max 150, distance 81.25 gives 0.5, so 0.575.
        /// </summary>
        private static float ScaleSlurHeight(float distance, float spaceHeight)
        {
            const float minValueModifier = .25f;
            const float maxValueModifier = 3f;

            float min = spaceHeight * minValueModifier;
            float max = spaceHeight * maxValueModifier;

            float scale = (Mathf.Clamp(distance, min, max) - min) / (max - min);
            return Mathf.Lerp(.15f, 1f, scale);
        }

        /// <summary>
        /// t runs 0 to 1 along the curve; offset is a tent peaking at 1 at t = 0.5, smoothed from
        /// 0.45 at the ends to 1 in the middle.
        /// </summary>
        private static float ThicknessModifierRegular(float t)
        {
            float offset = t <= .5f ? t * 2f : (1f - t) * 2f;
            return Mathf.SmoothStep(.45f, 1f, offset);
        }

        /// <summary>
        /// Same tent with a flatter range, 0.45 to 0.625.
        /// </summary>
        private static float ThicknessModifierSmall(float t)
        {
            float offset = t <= .5f ? t * 2f : (1f - t) * 2f;
            return Mathf.SmoothStep(.45f, .625f, offset);
        }
    }
}
