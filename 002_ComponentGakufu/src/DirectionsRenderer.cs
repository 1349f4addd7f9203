/*
 * Collects a score's direction elements (formatted text, other directions, dynamics, wedges and
 * pedals) during layout, and in Render turns each into a vector view on its measure's canvas. Each
 * Add overload stores one DirectionsInformation per element, except the wedge overload, which
 * pairs starts with stops by number and staff before keeping them. Render first builds and places
 * single-column directions through CreateDirectionView and CalculateDirectionViewPosition, then
 * draws each finished wedge across the measures it spans. Clear drops all pending and finished
 * entries, including wedges still waiting for a stop.
 */
using System.Collections.Generic;
using Component_MusicXml;
using Component_Vector;
using UnityEngine;
using MeasureView = Component_Gakufu.MeasureView;
using Staff = Component_MusicXml.Staff;

namespace Component_Gakufu
{
    /// <summary>
    ///     Supports the renderering of Directions (Metronome, dynamics, etc.)  Use this class for the following flow:
    ///     renderer.Add(Direction)
    ///     renderer.Render(musicFont)
    /// </summary>
    public class DirectionsRenderer
    {
        /// <summary>
        /// Single-column directions waiting for Render, in the order they were added.
        /// </summary>
        private readonly List<DirectionsInformation> directionList = new List<DirectionsInformation>();
        /// <summary>
        /// Wedges that have started but not yet stopped, keyed by CalculateKey. One still here when
        /// Render runs is not drawn.
        /// </summary>
        private readonly Dictionary<string, WedgeInformation> tempWedges = new Dictionary<string, WedgeInformation>();
        /// <summary>
        /// Wedges with both a start and a stop, ready for Render.
        /// </summary>
        private readonly List<WedgeInformation> wedges = new List<WedgeInformation>();

        /// <summary>
        /// Returns a point in measure canvas space with y growing downward. Tenths become units of
        /// -SpaceHeight/10, negated because MusicXML default-y points up. Horizontally the point
        /// moves from the column by the gap between the first note's default-x and the direction's.
        /// For example, SpaceHeight 10, note 20 and direction 5 give column.x - 15. Vertically,
        /// default-y wins, then placement, then the defaultY argument, then one space above the
        /// staff. The staff's Top is added last.
        /// </summary>
        public static Vector2 CalculateDirectionViewPosition(
            MusicFont musicFont,
            MeasureColumnView column,
            Position position,
            AboveBelow? placement,
            int staffIndex,
            float offsetX = 0,
            float? defaultY = null)
        {
            var pos = new Vector2(column.Position.x, 0);
            var unit = -musicFont.SpaceHeight / 10f;

            // No horizontal shift happens unless both the direction and the column's first note
            // carry default-x; otherwise the point stays at the column's x.
            if (position.DefaultX.HasValue && column.Notes.Count > 0)
            {
                var dx = column.Notes[0].DefaultX;
                if (dx.HasValue)
                {
                    //we apply the offset only if we have the provided default-x value.
                    var delta = dx.Value - position.DefaultX.Value;
                    pos.x = column.Position.x + delta * unit;
                }
            }

            pos.x += offsetX;

            if (position.DefaultY != null)
                pos.y = position.DefaultY.Value * unit;
            else if (placement != null)
            {
                var offset = musicFont.SpaceHeight * 3f;
                // Above puts the point 3 spaces over the staff top; below puts it 3 spaces under
                // the staff's bottom edge.
                if (placement.Value == AboveBelow.Above)
                    pos.y = -offset;
                else
                    pos.y = column.MeasureView.Staves[staffIndex].Height + offset;
            }
            else
            {
                var offset = -musicFont.SpaceHeight;
                pos.y = defaultY ?? offset;
            }

            // staffIndex must be valid both for the measure's Staves and for the score's staff
            // list, which supplies this staff's vertical offset.
            var staffData = column.MeasureView.ScoreView.ScoreData.Staves[staffIndex];
            pos.y += staffData.Top;

            return pos;
        }

        /// <summary>
        /// The element name is kept so CreateDirectionView can tell rehearsal marks from plain
        /// words.
        /// </summary>
        public void Add(Direction direction, FormattedText formattedText, MeasureColumnView column, int staffIndex)
        {
            directionList.Add(new DirectionsInformation
            {
                ElementName = formattedText.ElementName,
                Text = formattedText.Value,
                Position = formattedText.Position,
                Enclosure = formattedText.Enclosure,
                FontStyle = formattedText.FontStyle,
                MeasureColumnView = column,
                StaffIndex = staffIndex,
                IsDynamic = false,
                Direction = direction
            });
        }

        /// <summary>
        /// Other-direction text is drawn only if CreateDirectionView maps it to a known symbol; it
        /// never falls back to plain words.
        /// </summary>
        public void Add(Direction direction, OtherDirection otherDirection, MeasureColumnView column, int staffIndex)
        {
            directionList.Add(new DirectionsInformation
            {
                ElementName = "other-direction",
                Text = otherDirection.Value,
                Position = otherDirection.Position,
                MeasureColumnView = column,
                StaffIndex = staffIndex,
                IsDynamic = false,
                Direction = direction
            });
        }

        /// <summary>
        /// IsDynamic makes CreateDirectionView draw the text as a DynamicsView, falling back to 3
        /// spaces below the staff when neither default-y nor placement is given.
        /// </summary>
        public void Add(Direction direction, Dynamics dynamics, string text, MeasureColumnView column, int staffIndex)
        {
            directionList.Add(new DirectionsInformation
            {
                ElementName = "dynamics",
                Text = text,
                Position = dynamics.PrintStyleAlign,
                MeasureColumnView = column,
                StaffIndex = staffIndex,
                IsDynamic = true,
                Direction = direction
            });
        }

        /// <summary>
        /// A crescendo or diminuendo opens a wedge under the key, replacing any still-open wedge
        /// with the same key. A stop closes the open wedge, records its end column and moves it to
        /// the finished list. A stop with no open wedge is ignored, as is any other wedge type.
        /// </summary>
        public void Add(Direction direction, Wedge wedge, string key, MeasureColumnView column, int staffIndex)
        {
            var isOpen = tempWedges.ContainsKey(key);

            if (wedge.Type == WedgeType.Crescendo || wedge.Type == WedgeType.Diminuendo)
            {
                tempWedges[key] = new WedgeInformation
                {
                    StartWedge = wedge,
                    StartColumn = column,
                    Direction = direction,
                    StaffIndex = staffIndex
                };
            }
            else if (wedge.Type == WedgeType.Stop)
            {
                if (isOpen)
                {
                    tempWedges[key].EndWedge = wedge;
                    tempWedges[key].EndColumn = column;
                    wedges.Add(tempWedges[key]);
                    tempWedges.Remove(key);
                }
            }
        }

        public void Add(Direction direction, Pedal pedal, MeasureColumnView column, int staffIndex)
        {
            // Pedals are recognised later from the Direction itself; this text only keeps the
            // entry from matching other text checks, and the element name keeps it from being
            // drawn as words when it is not drawn as a pedal.
            directionList.Add(new DirectionsInformation
            {
                ElementName = "pedal",
                Text = "ThisIsAPedal",
                Position = pedal.Position,
                Direction = direction,
                MeasureColumnView = column,
                StaffIndex = staffIndex,
                IsDynamic = false
            });
        }

        /// <summary>
        /// Ignores a null direction or wedge, then builds the pairing key from the wedge number and
        /// staff.
        /// </summary>
        public void AddIfNeeded(Direction direction, Wedge wedge, string text, MeasureColumnView column, int staffIndex)
        {
            if (direction == null) return;
            if (wedge == null) return;

            var key = CalculateKey(wedge, staffIndex);
            Add(direction, wedge, key, column, staffIndex);
        }

        /// <summary>
        /// Open wedges are forgotten too, so a wedge started before Clear cannot be closed after
        /// it.
        /// </summary>
        public void Clear()
        {
            directionList.Clear();
            tempWedges.Clear();
            wedges.Clear();
        }

        /// <summary>
        /// Directions are drawn before wedges, and entries that no rule turns into a view are
        /// skipped.
        /// </summary>
        public void Render(MusicFont musicFont)
        {
            foreach (var di in directionList)
            {
                var view = CreateDirectionView(musicFont, di, out float offsetX, out float? defaultY);
                if (view == null) continue;

                var column = di.MeasureColumnView;
                var p = di.Position;
                var a = di.Direction.Placement;
                var s = di.StaffIndex;

                view.Position = CalculateDirectionViewPosition(musicFont, column, p, a, s, offsetX, defaultY);
                column.MeasureView.VectorCanvas.Add(view);
            }

            foreach (var wedge in wedges)
            {
                var offset = musicFont.SpaceHeight * 3f;
                // Passed as the fallback y, so a wedge with neither default-y nor placement sits 3
                // spaces below the staff.
                var height = wedge.StartColumn.MeasureView.Staves[wedge.StaffIndex].Height + offset;

                var startX = wedge.StartWedge.Position.DefaultX;
                var endX = wedge.EndWedge.Position.DefaultX;

                // default-x is left out of copies of the positions so the position helper does not
                // apply its note-relative offset; it is added back as a plain shift below. The
                // shared wedge objects keep it, so a reload lays the wedge out the same way.
                var startWedgePosition = new Position { DefaultY = wedge.StartWedge.Position.DefaultY };
                var endWedgePosition = new Position { DefaultY = wedge.EndWedge.Position.DefaultY };

                var startPosition = CalculateDirectionViewPosition(musicFont, wedge.StartColumn,
                    startWedgePosition, wedge.Direction.Placement, wedge.StaffIndex, 0, height);
                var endPosition = CalculateDirectionViewPosition(musicFont, wedge.EndColumn,
                    endWedgePosition, wedge.Direction.Placement, wedge.StaffIndex, 0, height);

                // This unit is positive, unlike the y unit, so default-x 12 with SpaceHeight 10
                // moves the point 12 to the right.
                var uint16 = musicFont.SpaceHeight / 10f;

                if (startX != null)
                    startPosition.x += startX.Value * uint16;
                if (endX != null)
                    endPosition.x += endX.Value * uint16;
                // Start and stop may lie in different measures. The callback draws a WedgeView of
                // the start wedge's type on the canvas of each measure it is called with, between
                // the points it is given.
                var type = wedge.StartWedge.Type;

                MeasureView.RenderMultiMeasureSpan(wedge.StartColumn.MeasureView, startPosition, wedge.EndColumn.MeasureView,
                    endPosition, -musicFont.SpaceHeight * 4, -musicFont.SpaceHeight * 0.5f,
                    (m, s, e, i, c) => { m.VectorCanvas.Add(new WedgeView(musicFont, s, e, type)); });
            }
        }

        /// <summary>
        /// An unnumbered wedge counts as number 0, so unnumbered wedges on one staff share a key
        /// and cannot overlap. For example, number 2 on staff 1 gives "2_1".
        /// </summary>
        private static string CalculateKey(Wedge wedge, int staffIndex)
        {
            return (wedge.Number ?? 0) + "_" + staffIndex;
        }

        /// <summary>
        /// Picks a view for one direction by testing rules in order, where the first match wins,
        /// and returns null when none apply. It also reports an x offset and a fallback y for
        /// CalculateDirectionViewPosition.
        /// </summary>
        private static VectorItem CreateDirectionView(
            MusicFont musicFont,
            DirectionsInformation directionsInformation,
            out float offsetX,
            out float? defaultY)
        {
            // make sure that each iterations overwrites this first:
            offsetX = 0;
            defaultY = null;

            var text = directionsInformation.Text;

            // Dynamics are tested first and skip every text rule below.
            if (directionsInformation.IsDynamic)
            {
                var offset = musicFont.SpaceHeight * 3f;
                defaultY = directionsInformation.MeasureColumnView.MeasureView.Staves[directionsInformation.StaffIndex]
                    .Height + offset;
                return new DynamicsView(musicFont, text);
            }

            // Other-direction text maps to ornaments, articulations or symbols by exact name or
            // prefix. Unmatched text continues through the later rules but is never drawn as plain
            // words.
            if (directionsInformation.ElementName == "other-direction")
            {
                if (text == "Reversed turn")
                    return new OrnamentView(musicFont, text, 0.9f, new Vector2(0f, 0.5f));
                if (text == "Trill")
                    return new OrnamentView(musicFont, text, 0.9f, new Vector2(0f, 1f));
                if (text.StartsWith("Up-bow"))
                    return new ArticulationView(musicFont, "up-bow", 1, 1f, new Vector2(0f, 0.85f));
                if (text.StartsWith("Down-bow"))
                    return new ArticulationView(musicFont, "down-bow", 1, 1f, new Vector2(0f, 0.85f));
                if (text.StartsWith("Open"))
                    return new ArticulationView(musicFont, "open", 1, 1f, new Vector2(0f, 0.5f));
                if (text.StartsWith("Closed"))
                    return new ArticulationView(musicFont, "closed", 1, 1f, new Vector2(0f, 0.5f));
                if (text.StartsWith("Snap"))
                    return new ArticulationView(musicFont, "snap-pizzicato", 1, 1f, new Vector2(0f, 0.5f));
                if (text == "Thick caesura")
                    return new ArticulationView(musicFont, "caesura", 1, 1f, new Vector2(0.5f, 0.5f));
                if (text == "Arrow up" || text == "Arrow down")
                    return new SymbolView(musicFont, text, 1f);
            }

            // Rehearsal text becomes words here, before the guitar-string, fingering and later
            // checks can claim it.
            if (directionsInformation.ElementName == "rehearsal" && WordsView.IsWords(text))
            {
                return new WordsView(musicFont, text, directionsInformation.Enclosure);
            }

            // Only the last character is drawn, so "Circled 3" becomes "3" in the guitar-string
            // font.
            if (GuitarStringView.IsGuitarString(text))
            {
                var textVersion = text[text.Length - 1].ToString();
                return new GuitarStringView(musicFont, textVersion);
            }

            if (FingeringView.IsFingering(text))
                return new FingeringView(musicFont, text);

            if (PluckView.IsPluck(text, directionsInformation.FontStyle))
            {
                //because he is located at the left beginning of the note, we have to offset the default position
                offsetX = 18.5f;
                return new PluckView(musicFont, text);
            }

            // Barre is tested after pluck, so text that both accept becomes a pluck mark.
            if (BarreView.IsBarre(text))
            {
                //because he is located at the left beginning of the note, we have to offset the default position
                offsetX = 18.5f;
                return new BarreView(musicFont, text);
            }

            if (HarmonicView.IsHarmonic(directionsInformation.MeasureColumnView, directionsInformation.StaffIndex, text))
                return new HarmonicView(musicFont, text);

            // Pedals are found from the Direction, not the text, and the first direction type is
            // taken as the Pedal to draw below the staff.
            if (PedalView.IsPedal(directionsInformation.Direction))
            {
                var offset = musicFont.SpaceHeight * 3f;
                defaultY = directionsInformation.MeasureColumnView.MeasureView.Staves[directionsInformation.StaffIndex]
                    .Height + offset;
                var pedal = directionsInformation.Direction.DirectionTypes[0] as Pedal;
                return PedalView.CreateSprite(musicFont, pedal);
            }

            if (StringTechniqueView.IsStringTechnique(text))
                return new StringTechniqueView(musicFont, text);

            // Expression words such as "dolce" are matched exactly, before the plain-words
            // fallback.
            if (ExpressionView.IsExpression(text))
                return new ExpressionView(musicFont, text);

            // Plain words are the last fallback; other-direction text and pedals that matched
            // nothing above are dropped.
            if (directionsInformation.ElementName != "other-direction" && directionsInformation.ElementName != "pedal" && WordsView.IsWords(text))
            {
                return new WordsView(musicFont, text, directionsInformation.Enclosure);
            }

            return null;
        }

        /// <summary>
        /// Everything Render needs to build and place one non-wedge direction. Enclosure and
        /// FontStyle are set only for formatted text.
        /// </summary>
        private class DirectionsInformation
        {
            public Direction Direction;
            public string ElementName;
            public EnclosureShape? Enclosure;
            public Component_MusicXml.FontStyle? FontStyle;
            public bool IsDynamic;
            public MeasureColumnView MeasureColumnView;
            public Position Position;
            public int StaffIndex;
            public string Text;
        }

        /// <summary>
        /// A wedge from its start element and column to its stop element and column; Direction
        /// supplies the placement used for both ends.
        /// </summary>
        private class WedgeInformation
        {
            public Direction Direction;
            public MeasureColumnView EndColumn;
            public Wedge EndWedge;
            public int StaffIndex;
            public MeasureColumnView StartColumn;
            public Wedge StartWedge;
        }
    }
}
