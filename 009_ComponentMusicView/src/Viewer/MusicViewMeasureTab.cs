/*
 * Lays out and draws one measure of guitar or bass tablature as a Unity UI graphic. Initialize
 * does all setup in one pass. It fetches the measure's notation, splits the measure into layout
 * buckets and lets ChordSpaceHelper widen the space for chord names. It then sizes and places the
 * RectTransform, clones chord-name and tuning labels from prototypes, and records a list of render
 * commands. OnPopulateMesh only replays that list. Ties that cross the barline read
 * lastNoteDistanceFromEnd from the preceding tab measure, so measures must be prepared left to
 * right.
 */
using System.Collections.Generic;
using System.Linq;
using Component_MusicView.Helpers;
using Component_MusicView.Notation;
using UnityEngine;
using UnityEngine.UI;

namespace Component_MusicView.Viewer
{
    public class MusicViewMeasureTab : MusicViewMeasure
    {
        [SerializeField] private Text chordPrototype;
        [SerializeField] private Text denominatorLabel;
        private bool isBass;
        private bool isLastMeasure;
        /// <summary>
        /// Distance from the right edge back to the last chord's x; the following measure reads it
        /// to draw a tie coming from this measure.
        /// </summary>
        private float lastNoteDistanceFromEnd;
        private int measureNumber;
        [SerializeField] private Text measureNumberLabel;
        /// <summary>
        /// Filled by PrepareRenderingCommands and replayed unchanged on every mesh rebuild.
        /// </summary>
        private readonly List<RenderCommand> commands = new List<RenderCommand>();
        private MusicNotationMeasure notationMeasure;
        [SerializeField] private Text numeratorLabel;
        /// <summary>
        /// Null when the previous measure is missing or not a tab measure; cross-measure ties are
        /// then skipped.
        /// </summary>
        private MusicViewMeasureTab previousMeasure;
        /// <summary>
        /// Pixel-adjusted rect captured when commands are built; every drawn position is an offset
        /// from its min corner.
        /// </summary>
        private Rect rect;
        [SerializeField] private Text tuningPrototype;

        public override Texture mainTexture
        {
            get { return musicView != null ? musicView.TabSprites.Blank.texture : null; }
        }

        public override float Initialize(
            MusicView musicView,
            MusicViewMeasure previousMeasure,
            float x,
            MusicNotationSong notation,
            int measure,
            int channel,
            int transpose,
            float scaleFactor,
            bool isBass,
            bool isTransposed)
        {
            measureNumber = measure;
            this.musicView = musicView;
            useLegacyMeshGeneration = false;
            // measure is 1-based, since the notation is fetched with measure - 1, so the last
            // measure is the one equal to notation.Count.
            isLastMeasure = measureNumber == notation.Count;
            this.previousMeasure = previousMeasure as MusicViewMeasureTab;

            var rectTransform = GetComponent<RectTransform>();

            var timeSignatureOffset = 0f;
            notationMeasure = notation.GetNotation(channel, transpose, measure - 1, isBass);
            if (notationMeasure.IsTimeSignatureChange)
            {
                // Two-digit numerators get a wider slot: 74 instead of 64 pixels reserved, with
                // the labels shifted 18 instead of 12.
                var offset = notationMeasure.TimeSignature.Numerator >= 10 ? 74 : 64;
                var labelOffset = notationMeasure.TimeSignature.Numerator >= 10 ? 18 : 12;
                timeSignatureOffset += offset;
                numeratorLabel.text = notationMeasure.TimeSignature.Numerator.ToString();
                denominatorLabel.text = notationMeasure.TimeSignature.Denominator.ToString();

                numeratorLabel.transform.localPosition += new Vector3(labelOffset, 0, 0);
                denominatorLabel.transform.localPosition += new Vector3(labelOffset, 0, 0);
            }
            else
            {
                // Without a time signature change the labels are removed and no space is reserved.
                Destroy(numeratorLabel.gameObject);
                Destroy(denominatorLabel.gameObject);
            }

            var subdivisionCount = notationMeasure.TabSudvisions;

            width = 0;

            MusicViewMeasureBucket lastBucket = null;
            // Builds one bucket per tab subdivision, each an equal share of the measure. With 4
            // subdivisions the starts are 0, 0.25, 0.5 and 0.75, each end is the next start, and
            // the last end is set to 1 below.
            for (var index = 0; index < subdivisionCount; index++)
            {
                var left = 0;
                var right = 6;
                var center = 26;

                var bucket = new MusicViewMeasureBucket
                {
                    Center = center,
                    Left = left,
                    Right = right,

                    DisplacementStart = index / (float) subdivisionCount
                };

                if (lastBucket != null)
                {
                    lastBucket.DisplacementEnd = bucket.DisplacementStart;
                }

                Buckets.Add(bucket);

                lastBucket = bucket;
            }

            if (lastBucket != null)
            {
                lastBucket.DisplacementEnd = 1.0f;
            }

            // Pads the first bucket by 12 plus the time signature space and the last by 12. This
            // indexing needs at least one bucket in the list.
            Buckets[0].Left += 12 + timeSignatureOffset;
            Buckets[Buckets.Count - 1].Right += 12;

            // The final measure trims 18 from the last bucket and appends a fixed 15-wide bucket
            // with both displacements at 1.
            if (isLastMeasure)
            {
                Buckets[Buckets.Count - 1].Right -= 18;

                var trailBucket = new MusicViewMeasureBucket
                {
                    Center = 15,
                    Left = 0,
                    Right = 15,

                    DisplacementStart = 1,
                    DisplacementEnd = 1
                };

                Buckets.Add(trailBucket);
            }

            // Finalize the render space
            width = 0;
            // Sums the bucket sizes before chord labels are considered.
            foreach (var bucket in Buckets)
            {
                width += bucket.Size;
            }

            // ChordSpaceHelper may enlarge width and contentWidth through ref. It returns one x
            // position per harmony, used below in the same order as notationMeasure.Harmonies.
            var positions = ChordSpaceHelper.Calculate(notationMeasure, CalculatePositionX, ref width, ref contentWidth, chordPrototype, Buckets);

            rectTransform.anchoredPosition = new Vector2(x, rectTransform.anchoredPosition.y);
            rectTransform.sizeDelta = new Vector2(width, rectTransform.sizeDelta.y);

            this.x = x;

            // Read after sizeDelta is set; CreateTuning and CalculatePositionY divide this height
            // into string spacing.
            height = rectTransform.rect.height;
            measureNumberLabel.text = measure.ToString();
            // Must be set before CreateTuning and PrepareRenderingCommands, which both read
            // isBass.
            this.isBass = isBass;


            for (var index = 0; index < notationMeasure.Harmonies.Count; index++)
            {
                var harmony = notationMeasure.Harmonies[index];
                CreateChord(harmony.Chord, harmony.Displacement, positions[index]);
            }

            // Tuning labels appear only on the first measure, using the bass tuning for bass
            // views.
            if (measure == 1)
            {
                CreateTuning(!this.isBass
                    ? GuitarHelper.StandardTuning
                    : GuitarHelper.BassTuning);
            }

            // Prototypes are removed once the clones exist, so no further chord or tuning labels
            // can be cloned on this instance.
            Destroy(chordPrototype.gameObject);
            Destroy(tuningPrototype.gameObject);

            // Commands are built after the size is final because PrepareRenderingCommands reads
            // the pixel rect; SetAllDirty then makes Unity rebuild the mesh through
            // OnPopulateMesh.
            PrepareRenderingCommands();

            SetAllDirty();

            return width;
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();

            for (var index = 0; index < commands.Count; index++)
            {
                var command = commands[index];
                command.Execute(vh);
            }
        }

        /// <summary>
        /// Spaces strings evenly up from rect.min. With height 100 and 6 lines the gap is 20, so
        /// string 3 sits at 60. LineCount must exceed 1.
        /// </summary>
        private float CalculatePositionY(int guitarString)
        {
            return guitarString * height / (musicView.LineCount - 1);
        }

        /// <summary>
        /// Clones the chord label under the prototype's parent, 8 pixels left of the given x,
        /// keeping the prototype's y and z.
        /// </summary>
        private void CreateChord(string text, float displacement, float x)
        {
            var copy = Instantiate(chordPrototype.gameObject);
            var newText = copy.GetComponent<Text>();

            newText.transform.SetParent(chordPrototype.transform.parent, false);
            newText.transform.localPosition = chordPrototype.transform.localPosition;
            newText.transform.localPosition =
                new Vector3(x - 8, newText.transform.localPosition.y, newText.transform.localPosition.z);

            newText.text = text;
        }

        /// <summary>
        /// With 6 strings and height 100 the gap is 20, so the labels move -1, 19, 39, 59, 79 and
        /// 99 pixels from the prototype; the int cast truncates fractional spacing.
        /// </summary>
        private void CreateTuning(int[] tuning)
        {
            var staffDistance = height / (tuning.Length - 1);

            for (var i = 0; i < tuning.Length; i++)
            {
                var copy = Instantiate(tuningPrototype.gameObject);
                var newText = copy.GetComponent<Text>();

                newText.transform.SetParent(tuningPrototype.transform.parent, false);
                newText.transform.localPosition = tuningPrototype.transform.localPosition;
                newText.transform.localPosition =
                    new Vector3(newText.transform.localPosition.x,
                        newText.transform.localPosition.y + (int) (staffDistance * i) - 1,
                        newText.transform.localPosition.z);

                newText.text = MusicNotationHelper.GetNoteName(tuning[i]);
            }
        }

        /// <summary>
        /// Measure 1 gets a 2-pixel line at its left edge. The last measure gets a 6-pixel and a
        /// 2-pixel line near its right edge, and every other measure gets one 2-pixel closing line.
        /// </summary>
        private void DrawBarLines()
        {
            if (measureNumber == 1)
            {
                //  1 line for those measures
                commands.Add(RenderCommand.DrawLineV(rect.min + new Vector2(1, 0), rect.height, 2, color,
                    musicView.TabSprites.Blank));
            }

            if (isLastMeasure)
            {
                // 2 lines for last measures
                commands.Add(RenderCommand.DrawLineV(rect.min + new Vector2(rect.width - 3, 0), rect.height, 6, color,
                    musicView.TabSprites.Blank));
                commands.Add(RenderCommand.DrawLineV(rect.min + new Vector2(rect.width - 1 - 10, 0), rect.height, 2, color,
                    musicView.TabSprites.Blank));
            }
            else
            {
                //  1 line for other measures
                commands.Add(RenderCommand.DrawLineV(rect.min + new Vector2(rect.width - 1, 0), rect.height, 2,
                    color,
                    musicView.TabSprites.Blank));
            }
        }

        /// <summary>
        /// Uses the same spacing as CalculatePositionY, so fret numbers land on these lines.
        /// </summary>
        private void DrawStaffLines()
        {
            var staffDistance = rect.height / (musicView.LineCount - 1);

            for (var i = 0; i < musicView.LineCount; i++)
            {
                commands.Add(RenderCommand.DrawLineH(rect.min + new Vector2(0, i * staffDistance), rect.width, 2,
                    color,
                    musicView.TabSprites.Blank));
            }
        }

        /// <summary>
        /// Fixed y for duration symbols, 20 pixels below rect.min.
        /// </summary>
        private float DurationY()
        {
            return -20;
        }

        private void PrepareRenderingCommands()
        {
            // Clearing first keeps a rebuild from duplicating commands.
            commands.Clear();

            if (notationMeasure == null) return;

            rect = GetPixelAdjustedRect();

            // Lines are added first, so OnPopulateMesh writes them before numbers and symbols.
            DrawStaffLines();
            DrawBarLines();

            var chords = notationMeasure.Chords;
            foreach (var chord in chords)
            {
                // Chords continuing a tie and chords hidden from tab get no fret number; their
                // duration symbols are still drawn below.
                if (chord.TiePrevious == null && chord.HideFromTab == false)
                {
                    var x = CalculatePositionX(chord.Displacement);
                    foreach (var note in chord.Notes)
                    {
                        // A string of -1 means the note has no position for this instrument, so it
                        // gets no number.
                        if (isBass && note.BassNote.GuitarString == -1) continue;
                        if (!isBass && note.GuitarNote.GuitarString == -1) continue;

                        if (isBass)
                        {
                            // Fret numbers wrap around the sprite array length, so a Numbers array
                            // with no entries would cause a divide-by-zero.
                            commands.Add(RenderCommand.DrawSprite(
                                musicView.TabSprites.Numbers[note.BassNote.GuitarFret % musicView.TabSprites.Numbers.Length],
                                rect.min + new Vector2(x, CalculatePositionY(note.BassNote.GuitarString)),
                                new Vector2(26, 26),
                                WhiteColor32));
                        }
                        else
                        {
                            commands.Add(RenderCommand.DrawSprite(
                                musicView.TabSprites.Numbers[note.GuitarNote.GuitarFret % musicView.TabSprites.Numbers.Length],
                                rect.min + new Vector2(x, CalculatePositionY(note.GuitarNote.GuitarString)),
                                new Vector2(26, 26),
                                WhiteColor32));
                        }
                    }
                }
            }

            // Draw chords durations
            if (notationMeasure.Chords.Count == 0 || notationMeasure.Chords.All(n => n.Duration.IsRest))
            {
                // An empty measure, or one made only of rests, shows a single Rests[0] at the
                // horizontal middle instead of per-chord symbols.
                commands.Add(RenderCommand.DrawSprite(
                    musicView.TabSprites.Rests[0],
                    rect.min + new Vector2(rect.size.x / 2, -28),
                    musicView.TabSprites.Rests[0].GetSize() * .5f,
                    color));
            }
            else
            {
                foreach (var chord in notationMeasure.Chords)
                {
                    // FullNoteIndex picks from Rests or Notes, so each used index needs an entry
                    // there. Rests at index 0 or 1 drop 8 pixels and notes at index 0 drop 6.
                    var noteIndex = chord.Duration.FullNoteIndex;
                    var sprite = chord.Duration.IsRest ? musicView.TabSprites.Rests[noteIndex] : musicView.TabSprites.Notes[noteIndex];
                    var offset = Vector2.zero;
                    if (chord.Duration.IsRest)
                    {
                        if (noteIndex == 0 || noteIndex == 1)
                        {
                            offset.y = -8;
                        }
                    }
                    else
                    {
                        if (noteIndex == 0)
                        {
                            offset.y = -6;
                        }
                    }

                    var startX = CalculatePositionX(chord.Displacement);
                    var chordPosition = new Vector2(startX, DurationY());
                    var fudges = new Vector2(0.0f, 2.0f);
                    // Durations above 0.75 are moved 2 pixels left.
                    if (chord.Duration.BaseDuration > 0.75f)
                    {
                        fudges.x -= 2f;
                    }
                    commands.Add(RenderCommand.DrawSprite(
                        sprite,
                        rect.min + chordPosition + offset + fudges,
                        sprite.GetSize() * .5f,
                        color));

                    if (chord.Duration.IsDot)
                    {
                        var dotOffset = new Vector2(8, -8);
                        commands.Add(RenderCommand.DrawSprite(
                            musicView.TabSprites.Dot,
                            rect.min + chordPosition + dotOffset + fudges,
                            musicView.TabSprites.Dot.GetSize() * .5f,
                            color));
                    }

                    // Tie from this chord to the next tied chord's x minus 10, drawn 12 pixels
                    // below the duration row.
                    if (chord.TieNext != null)
                    {
                        var nextPosition = new Vector2(CalculatePositionX(chord.TieNext.Displacement) - 10, DurationY());
                        var distance = nextPosition.x - chordPosition.x;
                        commands.Add(RenderCommand.DrawTie(
                            rect.min + chordPosition + new Vector2(2, -12),
                            distance,
                            4,
                            -1,
                            1,
                            color,
                            musicView.TabSprites.Blank));
                    }

                    // Ends the tie at the previous measure's last chord. If that chord sat 50
                    // pixels before its measure's right edge, endPosition.x is -50, and the tie
                    // reaches back with a negative distance.
                    if (chord.TieWithPreviousMeasure && previousMeasure != null)
                    {
                        var startPosition = chordPosition;
                        startPosition.x -= 10;
                        var endPosition = new Vector2(-previousMeasure.lastNoteDistanceFromEnd, DurationY());
                        var distance = endPosition.x - startPosition.x;
                        commands.Add(RenderCommand.DrawTie(
                            rect.min + startPosition + new Vector2(2, -12),
                            distance,
                            4,
                            -1,
                            1f,
                            color,
                            musicView.TabSprites.Blank));
                    }
                }
            }

            // Recorded after this measure's ties so the next measure can read it; with no chords
            // it keeps its default of 0.
            if (notationMeasure.Chords.Count > 0)
            {
                var lastChord = notationMeasure.Chords[notationMeasure.Chords.Count - 1];
                lastNoteDistanceFromEnd = width - CalculatePositionX(lastChord.Displacement);
            }

            // Draw triplet groups
            foreach (var group in notationMeasure.TripletGroups)
            {
                // The bracket runs at y -40, starting 6 pixels before the first chord and ending
                // at the last.
                var start = new Vector2(CalculatePositionX(group.FirstChord.Displacement) - 6, DurationY() - 20);
                var end = new Vector2(CalculatePositionX(group.LastChord.Displacement), DurationY() - 20);

                // Both ends are rounded to whole pixels, but the span below still uses the
                // unrounded positions.
                var fixedStart = rect.min + start;
                fixedStart.x = Mathf.RoundToInt(fixedStart.x);

                var fixedEnd = rect.min + end;
                fixedEnd.x = Mathf.RoundToInt(fixedEnd.x);

                // This local span hides the measure's width field inside the loop.
                var width = end.x - start.x;
                var thickness = 1;

                // The two halves leave a 20-pixel gap at the middle for the triplet sprite; a
                // 100-pixel span gives two 40-pixel segments.
                commands.Add(RenderCommand.DrawLineH(fixedStart, width * .5f - 10, thickness, color,
                    musicView.TabSprites.Blank));
                commands.Add(RenderCommand.DrawLineH(fixedStart + new Vector2(width * .5f + 10, 0), width * .5f - 10,
                    thickness, color, musicView.TabSprites.Blank));

                // Short 4-pixel end ticks, inset by half the thickness.
                commands.Add(RenderCommand.DrawLineV(fixedStart + new Vector2(thickness * .5f, 0), 4, thickness, color,
                    musicView.TabSprites.Blank));
                commands.Add(RenderCommand.DrawLineV(fixedEnd - new Vector2(thickness * .5f, 0), 4, thickness, color,
                    musicView.TabSprites.Blank));

                commands.Add(RenderCommand.DrawSprite(musicView.TabSprites.Triplet,
                    fixedStart + new Vector2(width * 0.5f, 0), musicView.TabSprites.Triplet.GetSizeForHeight(8), color));
            }
        }
    }
}
