/*
 * Lays out and draws one measure of a staff as a Unity UI graphic. Initialize first gives each
 * chord a bucket of left space, head width and right space, and widens the first bucket for clef,
 * key signature and time signature. It then passes the buckets to ChordSpaceHelper for final
 * spacing, sizes the RectTransform, places chord-symbol and note-name labels, and records a list
 * of RenderCommands. OnPopulateMesh replays that list whenever Unity rebuilds the mesh. A tie that
 * crosses the barline reads the last chord and distance that the previous measure recorded, so it
 * appears only if the previous measure was initialized first.
 */
namespace Component_MusicView.Viewer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;
    using Component_MusicView.Helpers;
    using Component_MusicView.Notation;
    using Component_MusicView.Songs;

    public class MusicViewMeasureScore : MusicViewMeasure
    {
        /// <summary>
        /// The graphic uses the texture behind the Blank score sprite. It is null until Initialize
        /// has set musicView.
        /// </summary>
        public override Texture mainTexture
        {
            get
            {
                return musicView != null ? musicView.ScoreSprites.Blank.texture : null;
            }
        }

        /// <summary>
        /// Builds the layout and the draw list for one measure and returns its width in pixels.
        /// measure is 1-based. The method destroys its label and prototype objects and appends to
        /// extraMargins and Buckets without clearing them, so it expects a fresh instance.
        /// </summary>
        public override float Initialize(MusicView musicView, MusicViewMeasure previousMeasure, float x, MusicNotationSong notation, int measure, int channel, int transpose, float scaleFactor, bool isBass, bool isTransposed)
        {
            this.musicView = musicView;

            // Disable legacy mesh generation.
            useLegacyMeshGeneration = false;

            // Cache member values.
            measureNumber = measure;
            // Because measure is 1-based, the measure equal to the song's count is the last one.
            // It gets the closing double barline and an extra trailing bucket.
            isLastMeasure = measureNumber == notation.Count;
            this.previousMeasure = previousMeasure as MusicViewMeasureScore;
            // GetNotation takes a 0-based index, hence measure - 1.
            notationMeasure = notation.GetNotation(channel, transpose, measure - 1, isBass);
            // 0 selects the treble entry of ScoreSprites.Clefs and 1 the bass entry. The same
            // value also picks the clef spacing and the clef drawing offsets.
            clefIndex = isBass ? 1 : 0;
            transposeClef = isTransposed;

            // Position data.
            float endOfMargins = 0f;

            // Get rectransform for this measure object.
            RectTransform rectTransformMeasure = GetComponent<RectTransform>();

            // Customize things.
            int timeSignatureSpace  = notationMeasure.TimeSignature.Numerator >= 10 ? 74 : 64;
            // Two-digit numerators need more room. For example, 12/8 reserves 74 px and shifts the
            // labels 18 px, while 3/4 reserves 64 px and shifts them 12 px.
            float timeSignatureOffset = notationMeasure.TimeSignature.Numerator >= 10 ? 18f : 12f;
            // Clef room is 44 px for treble and 48 px for bass. It is added only on measure 1.
            int clefSpace = clefIndex == 0 ? 44 : 48;

            // Add margin if this measure has a time signature change.
            if (notationMeasure.IsTimeSignatureChange)
            {
                // Time-signature space goes straight into endOfMargins, not into extraMargins.
                // Key-signature drawing sums extraMargins, so it never counts this space.
                endOfMargins += timeSignatureSpace;
                numeratorLabel.text = notationMeasure.TimeSignature.Numerator.ToString();
                denominatorLabel.text = notationMeasure.TimeSignature.Denominator.ToString();
                numeratorLabel.transform.localPosition += new Vector3(timeSignatureOffset, 0f, 0f);
                denominatorLabel.transform.localPosition += new Vector3(timeSignatureOffset, 0f, 0f);
            }
            else
            {
                // Without a time-signature change the labels are removed. Unity's Destroy takes
                // effect at the end of the frame, so the margin loop below can still shift these
                // objects.
                Destroy(numeratorLabel.gameObject);
                Destroy(denominatorLabel.gameObject);
            }

            // Add clef margin if this is the first measure.
            if (measure == 1)
            {
                // Order in extraMargins matters: the clef comes first, then the key signature.
                // When drawing, all entries except the last give the key signature's starting x.
                extraMargins.Add(clefSpace);
            }

            // Calculate positions of accidents in the key signature, if there is a key signature change.
            keySignatureAccidentalPositions = null;
            if (notationMeasure.IsKeySignatureChange)
            {
                KeySignature keySignature = notationMeasure.KeySignature;
                // A key with zero sharps and flats reserves no space and leaves the positions
                // null, so PrepareRenderingCommands draws no key signature.
                if (keySignature.SharpsFlats != 0)
                {
                    keySignatureAccidentalPositions = KeySignatureHelper.GetPositions(keySignature, isBass);
                    // 1 for sharps and -1 for flats. This value is later passed to
                    // DrawAccidentSprite as the accidental kind.
                    keySignatureAccidentalsType = keySignature.SharpsFlats > 0 ? 1 : -1;
                    keySignatureAccidentalGap = keySignature.SharpsFlats > 0 ? 18f : 13f;
                    // For example, three sharps need 10 + 3 * 18 = 64 px and two flats need 10 + 2
                    // * 13 = 36 px.
                    float keySignatureSize = 10f + keySignatureAccidentalPositions.Count * keySignatureAccidentalGap;
                    extraMargins.Add(keySignatureSize);
                }
            }

            // Push measures depending on whether margin flags are set.
            foreach (float extraMargin in extraMargins)
            {
                // Each extra margin also pushes both time-signature labels right. They therefore
                // end up after the clef and key signature.
                endOfMargins += extraMargin;
                numeratorLabel.transform.localPosition += new Vector3(extraMargin, 0f, 0f);
                denominatorLabel.transform.localPosition += new Vector3(extraMargin, 0f, 0f);
            }

            // Calculate content widths
            this.x = x;
            width = 0f;

            // Each chord gets one bucket. lastBucket lets each bucket's DisplacementEnd be set to
            // the next chord's DisplacementStart.
            var lastBucket = (MusicViewMeasureBucket)null;
            foreach (var chord in notationMeasure.Chords.ToArray())
            {
                var left = 0f;
                var right = 0f;
                // Half the sprite size, matching the 0.5 scale used when sprites are drawn.
                var size = CalculateNoteSize(chord).x;

                // Account for accidents.
                if (chord.HasOffset < 0)
                {
                    // A chord whose head is displaced sideways needs room for the shifted head.
                    // That room is the head width minus 2 px, or minus 4 px when BaseDuration is 4
                    // or more. A negative HasOffset puts the room on the left, a positive one on
                    // the right.
                    float otherNoteHead = chord.Duration.BaseDuration < 4f ? 2f : 4f;
                    left += size - otherNoteHead;
                }
                else if (chord.HasOffset > 0)
                {
                    float otherNoteHead = chord.Duration.BaseDuration < 4f ? 2f : 4f;
                    right += size - otherNoteHead;
                }

                if (chord.HasAccidentals)
                {
                    // Accidentals take 4 px per column plus 15 px, one line unit, per unit of
                    // TotalOffset.
                    left += chord.AccidentalGroup.ColumnCount * 4f;
                    left += chord.AccidentalGroup.TotalOffset * 15f;
                }

                // Account for dots.
                if (chord.HasDots)
                {
                    right += 12f;
                }

                // Account for flag.
                if (chord.StemDirection == 1 && chord.HasFlag)
                {
                    // FlagCount is clamped to the three flag sprites, so a note with 4 flags uses
                    // the 3-flag sprite. Only up-stem chords reserve flag room here.
                    int count = Mathf.Clamp(chord.Duration.FlagCount, 1, 3) - 1;
                    float width = musicView.ScoreSprites.Flags[count].GetSize().x * 0.5f;
                    right += width;
                }

                // Account for ties.
                if (chord.TieNext != null)
                {
                    // A tie that starts on this chord adds three quarters of the head width on the
                    // right.
                    right += size * 0.75f;
                }

                // Every bucket starts with 24 px of MinPadding, and longer notes get more below.
                var bucket = new MusicViewMeasureBucket
                {
                    Center = size,
                    Left = left,
                    Right = right,
                    DisplacementStart = chord.Displacement,
                    MinPadding = 24f,
                };

                // Account for notes that are next to each other.
                if (chord.Duration.BaseDuration >= 3.9f) // Whole note
                {
                    bucket.MinPadding += 30f;
                }
                else if (chord.Duration.BaseDuration >= 1.9f) // Half note
                {
                    bucket.MinPadding += 18f;
                }
                else if (chord.Duration.BaseDuration >= 0.9f) // Quarter note
                {
                    bucket.MinPadding += 12f;
                }
                else if (chord.Duration.BaseDuration >= 0.4f) // 8th note
                {
                    bucket.MinPadding += 6f;
                }

                if (lastBucket != null)
                {
                    // Chaining the displacements makes each bucket cover the stretch from its
                    // chord to the next one.
                    lastBucket.DisplacementEnd = bucket.DisplacementStart;
                }

                Buckets.Add(bucket);

                lastBucket = bucket;
            }

            if (lastBucket != null)
            {
                // The final chord's span runs to displacement 1, the end of the measure.
                lastBucket.DisplacementEnd = 1f;
            }

            // If there are 2 buckets, use min padding. Otherwise always use 24px.
            if (Buckets.Count >= 2)
            {
                for (int i = 0; i < Buckets.Count - 1; i++)
                {
                    // The next chord's own left space counts toward the gap. A quarter (MinPadding
                    // 36) followed by a chord with Left 19 gets 24 px, since 19 + 24 >= 36.
                    // Followed by a chord with Left 0, it gets the full 36.
                    if (Buckets[i + 1].Left + 24f >= Buckets[i].MinPadding)
                    {
                        Buckets[i].Right += 24f;
                    }
                    else
                    {
                        Buckets[i].Right += Buckets[i].MinPadding;
                    }
                }
            }

            // Fixed 20 px margins at the start and end of the content. Both are subtracted again
            // when contentWidth is computed.
            float MARGIN_NEAR = 20f;
            float MARGIN_FAR = 20f;

            // All signature space (clef, key, time) sits in front of the first chord's bucket.
            Buckets[0].Left += MARGIN_NEAR + endOfMargins;

            if (isLastMeasure)
            {
                // A lone chord in the final measure gets 60 px more on its right, before the
                // closing bucket is added.
                if (Buckets.Count == 1)
                {
                    Buckets[Buckets.Count - 1].Right += MARGIN_NEAR * 3f;
                }

                // A chord-less bucket pinned at displacement 1 reserves room at the right edge,
                // where DrawBarLines puts the thick and thin final barlines.
                var bucket = new MusicViewMeasureBucket
                {
                    Center = 30f,
                    Left = 10f,
                    Right = 20f,
                    DisplacementStart = 1f,
                    DisplacementEnd = 1f,
                };

                Buckets.Add(bucket);
            }
            else
            {
                // Inner measures end with MARGIN_FAR plus the last chord's MinPadding. A lone
                // chord gets another 40 px.
                Buckets[Buckets.Count - 1].Right += MARGIN_FAR;
                Buckets[Buckets.Count - 1].Right += Buckets[Buckets.Count - 1].MinPadding;
                if (Buckets.Count == 1)
                {
                    Buckets[Buckets.Count - 1].Right += MARGIN_NEAR * 2f;
                }
            }

            // The width is the sum of all bucket sizes, including the trailing bucket of the last
            // measure.
            width = 0f;
            foreach (var bucket in Buckets)
            {
                width += bucket.Size;
            }

            // For example, width 400 with 108 px of signatures leaves 400 - 108 - 20 - 20 = 252 px
            // of content. contentStart is the first bucket's widened Left.
            contentWidth = width - endOfMargins - MARGIN_NEAR - MARGIN_FAR;
            contentStart = Buckets[0].Left;

            // Calculate space between chords.
            float[] chordDisplacements = ChordSpaceHelper.Calculate(
                notationMeasure,
                CalculatePositionX,
                ref width,
                ref contentWidth,
                chordPrototype,
                Buckets);

            // Refresh size of measure (next measure will be tacked on after this).
            rectTransformMeasure.anchoredPosition = new Vector2(x, rectTransformMeasure.anchoredPosition.y);
            // The rect gets its size only after spacing is final, so the pixel-adjusted rect read
            // in PrepareRenderingCommands has this width.
            rectTransformMeasure.sizeDelta = new Vector2(width, rectTransformMeasure.sizeDelta.y);

            // Calculate height.
            height = rectTransformMeasure.rect.height;

            // This must precede the bounds calculation and PrepareRenderingCommands, because both
            // read the StemEnd values it rewrites.
            AdjustBeamEnds();

            measureNumberLabel.text = measureNumber.ToString();

            var highestNoteY = 0f;
            var lowestNoteY = 0f;
            // Chord symbols are kept at or above highestNoteY and note names at or below
            // lowestNoteY.
            CalculateHighestAndLowestNotePositions(out highestNoteY, out lowestNoteY);

            // Harmonies.
            for (int i = 0; i < notationMeasure.Harmonies.Count; ++i)
            {
                var harmony = notationMeasure.Harmonies[i];
                // Chord symbols take their x from ChordSpaceHelper's array, not from
                // CalculatePositionX of the harmony displacement.
                CreateChord(harmony.Chord, harmony.Displacement, chordDisplacements[i], highestNoteY);
            }

            // Destroy prototypes.
            Destroy(chordPrototype.gameObject);

            // Indian note names.
            var lyrics = notationMeasure.IndianNoteNames;
            // Measures without note names create nothing, leaving the parent empty.
            if (lyrics.Count > 0)
            {
                var parent = indianNoteNamesParent.transform;
                foreach (var note in lyrics)
                {
                    // Indian and western names sit under separate parents, so SetNoteNameMode can
                    // switch them by toggling the parents alone.
                    CreateNote(parent, note.Text, note.Displacement, noteNamePrototype.color, lowestNoteY);
                }
            }

            // Western note names.
            lyrics = notationMeasure.WesternNoteNames;
            if (lyrics.Count > 0)
            {
                var parent = westernNoteNamesParent.transform;
                foreach (var note in lyrics)
                {
                    CreateNote(parent, note.Text, note.Displacement, noteNamePrototype.color, lowestNoteY);
                }
            }

            // Destroy prototypes.
            Destroy(noteNamePrototype.gameObject);

            // Disable all note name modes.
            SetNoteNameMode(ScoreNoteNameMode.None);

            // Prepare the drawing commands to be executed before Mesh generation.
            PrepareRenderingCommands();

            // Marking the graphic dirty makes Unity rebuild it, and the rebuild runs
            // OnPopulateMesh over the commands just prepared.
            SetAllDirty();

            // The caller gets the width after ChordSpaceHelper may have changed it.
            return width;
        }

        /// <summary>
        /// Shows at most one of the two name sets. A mode value not listed here leaves both parents
        /// as they were.
        /// </summary>
        public void SetNoteNameMode(ScoreNoteNameMode mode)
        {
            switch (mode)
            {
                case ScoreNoteNameMode.None:
                    indianNoteNamesParent.SetActive(false);
                    westernNoteNamesParent.SetActive(false);
                    break;
                case ScoreNoteNameMode.Western:
                    indianNoteNamesParent.SetActive(false);
                    westernNoteNamesParent.SetActive(true);
                    break;
                case ScoreNoteNameMode.Indian:
                    indianNoteNamesParent.SetActive(true);
                    westernNoteNamesParent.SetActive(false);
                    break;
            }
        }

        /// <summary>
        /// No layout happens here; the mesh holds only what PrepareRenderingCommands recorded. Any
        /// layout change therefore needs a new PrepareRenderingCommands call before the next
        /// rebuild.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();

            for (int i = 0; i < commands.Count; ++i)
            {
                commands[i].Execute(vh);
            }
        }

        /// <summary>
        /// Straightens stems inside each beam group. Each flagged and beamed chord's StemEnd is set
        /// by linear interpolation between the group's BeamStart and BeamEnd, using the chord's x
        /// position across the group. For example, with the first chord at x 100, the last at 200
        /// and a chord at 150, the ratio is 0.5 and the stem ends halfway between BeamStart and
        /// BeamEnd.
        /// </summary>
        private void AdjustBeamEnds()
        {
            foreach (var beamGroup in notationMeasure.BeamGroups)
            {
                int chordCount = beamGroup.Chords.Count;
                // A single-chord group has no span to interpolate across; the ratio needs two
                // chords.
                if (chordCount > 1)
                {
                    var firstChord = beamGroup.Chords[0];
                    var lastChord = beamGroup.Chords[chordCount - 1];
                    var firstChordX = CalculatePositionX(firstChord.Displacement);
                    var lastChordX = CalculatePositionX(lastChord.Displacement);
                    foreach (var chord in beamGroup)
                    {
                        bool hasFlag = chord.Duration.FlagCount != 0;
                        bool isBeamed = chord.BeamNext != null || chord.BeamPrevious != null;
                        if (hasFlag && isBeamed)
                        {
                            float ratio = (CalculatePositionX(chord.Displacement) - firstChordX) / (lastChordX - firstChordX);
                            chord.StemEnd = Mathf.Lerp(chord.BeamStart, chord.BeamEnd, ratio);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the vertical extent of all stems in pixels. Triplet chords are stretched to
        /// include their marker. The results are padded before they serve as label limits.
        /// </summary>
        private void CalculateHighestAndLowestNotePositions(out float highestNoteY, out float lowestNoteY)
        {
            highestNoteY = float.NegativeInfinity;
            lowestNoteY = float.PositiveInfinity;

            foreach (var chord in notationMeasure.Chords)
            {
                var y = chord.StemEnd;

                // Adjust position if this is a triplet.
                if (chord.IsTriplet)
                {
                    y += chord.StemDirection; // Extend stem end to where the triplet marker is.
                    if (chord.StemDirection == 1 && y < 5f)
                    {
                        y = 5f;
                    }
                    if (chord.StemDirection == -1 && y > -1f)
                    {
                        y = -1f;
                    }
                }

                var yEnd = CalculatePositionY(y);
                var yStart = CalculatePositionY(chord.StemStart);

                // Both stem ends are checked because a stem can point either way.
                if (yEnd > highestNoteY) highestNoteY = yEnd;
                if (yEnd < lowestNoteY) lowestNoteY = yEnd;
                if (yStart > highestNoteY) highestNoteY = yStart;
                if (yStart < lowestNoteY) lowestNoteY = yStart;
            }

            // With no chords the bounds stay at negative and positive infinity. The Max and Min
            // calls in CreateChord and CreateNote then keep the prototype heights.
            highestNoteY -= 4f;
            lowestNoteY -= 54f;
        }

        /// <summary>
        /// Rests use the rest sprite for their duration and notes use the note-head sprite, both at
        /// half size.
        /// </summary>
        private Vector2 CalculateNoteSize(MusicNotationChord chord)
        {
            if (chord.Duration.IsRest)
            {
                return musicView.ScoreSprites.Rests[chord.Duration.FullNoteIndex].GetSize() * 0.5f;
            }
            else
            {
                return musicView.ScoreSprites.NoteHeads[chord.Duration.NoteHeadIndex].GetSize() * 0.5f;
            }
        }

        private float CalculatePositionY(float line)
        {
            return line * 15f;
        }

        /// <summary>
        /// Centers the whole-measure rest between the start of the content and 20 px before the
        /// right edge. Without buckets it falls back to half the width.
        /// </summary>
        private float CalculateWholeNoteRestPositionX()
        {
            if (Buckets.Count == 0)
            {
                return width * 0.5f;
            }

            float left = Buckets[0].Left;
            float right = width - 20f;
            return (left + right) * 0.5f;
        }
        /// <summary>
        /// Clones the chord prototype under the same parent and places its text 8 px left of x. Its
        /// height is the prototype's height, raised to highestNoteY when a stem reaches above it.
        /// </summary>
        private void CreateChord(string text, float displacement, float x, float highestNoteY)
        {
            var padding = 8f;

            var note = Instantiate(chordPrototype.gameObject).GetComponent<Text>();
            note.transform.SetParent(chordPrototype.transform.parent, false);
            note.transform.localPosition = chordPrototype.transform.localPosition;
            note.transform.localPosition = new Vector3(x - padding * 1, Mathf.Max(note.transform.localPosition.y, highestNoteY), note.transform.localPosition.z);
            note.text = text;
        }

        /// <summary>
        /// Clones the note-name prototype under the given parent at the displacement's x. Its
        /// height is the prototype's height, lowered to lowestNoteY when a stem reaches below it.
        /// </summary>
        private Text CreateNote(Transform parent, string text, float displacement, Color color, float lowestNoteY)
        {
            var note = Instantiate(noteNamePrototype.gameObject).GetComponent<Text>();
            note.transform.SetParent(parent, false);
            note.transform.localPosition = noteNamePrototype.transform.localPosition;
            note.transform.localPosition = new Vector3(CalculatePositionX(displacement), Mathf.Min(note.transform.localPosition.y, lowestNoteY), note.transform.localPosition.z);
            note.text = text;
            note.color = color;

            return note;
        }

        /// <summary>
        /// Places each accidental left of the chord's head. The shift is by its own OffsetX, half
        /// its column width and 4 px per column counted from 1.
        /// </summary>
        private void DrawAccidents(MusicNotationChord chord, float noteWidth, Color color)
        {
            // Determine which size we should use to alter our position since there might be a head of a different size.
            float otherNoteHeadWidth = chord.Duration.BaseDuration < 4f ? 2f : 4f;

            // Adjust X positioning if chord has second offset applied.
            float offset = (noteWidth - otherNoteHeadWidth) * (chord.HasOffset < 0 ? 1 : 0);

            // When the displaced head is on the left, accidentals move further left by the same
            // amount the head moved.
            float offsetX = CalculatePositionX(chord.Displacement) - noteWidth * 0.5f - offset;
            foreach (var accidental in chord.AccidentalGroup.Accidentals)
            {
                // Figure out position of the accident.
                float offset1 = accidental.OffsetX * 15f;
                float offset2 = chord.AccidentalGroup.GetColumnWidth(accidental.Column) * 15f * 0.5f;
                // For example, an accidental in column 0 with OffsetX 0 and column width 1 sits
                // 7.5 + 4 = 11.5 px left of the head's left edge.
                float offset3 = (accidental.Column + 1) * 4f;

                // Draw the accidental.
                var position = rect.min + new Vector2(offsetX - offset1 - offset3 - offset2, CalculatePositionY(accidental.Line));
                DrawAccidentSprite(accidental.Accidental, position, color);
            }
        }

        /// <summary>
        /// Accidental values are offset by 2 to index ScoreSprites.Accidentals. The key signature
        /// passes 1 or -1, which selects index 3 or 1.
        /// </summary>
        private void DrawAccidentSprite(int accident, Vector2 position, Color color)
        {
            var accidentalSprite = musicView.ScoreSprites.Accidentals[accident + 2];
            var accidentSize = accidentalSprite.GetSize() * 0.5f;

            // Negative values are raised 7.5 px, half a line unit.
            var offsetY = accident < 0 ? 7.5f : 0f;

            commands.Add(RenderCommand.DrawSprite(accidentalSprite, position + new Vector2(0f, offsetY), accidentSize, color));
        }

        /// <summary>
        /// Every measure draws its right barline. Only measure 1 also draws one at its left edge,
        /// since each later measure relies on the previous one's right line.
        /// </summary>
        private void DrawBarLines()
        {
            // Beginning/end barlines
            if (measureNumber == 1)
            {
                // Height 60 spans the five staff lines from y 0 to y 60.
                commands.Add(RenderCommand.DrawLineV(rect.min + new Vector2(1f, 0f), 60f, 2f, color, musicView.ScoreSprites.Blank));
            }

            if (isLastMeasure)
            {
                commands.Add(RenderCommand.DrawLineV(rect.min + new Vector2(rect.width - 3f, 0f), 60f, 6f, color, musicView.ScoreSprites.Blank));
                commands.Add(RenderCommand.DrawLineV(rect.min + new Vector2(rect.width - 1f - 10f, 0f), 60f, 2f, color, musicView.ScoreSprites.Blank));
            }
            else
            {
                commands.Add(RenderCommand.DrawLineV(rect.min + new Vector2(rect.width - 1f, 0f), 60f, 2f, color, musicView.ScoreSprites.Blank));
            }
        }

        /// <summary>
        /// Draws the beam segments from this chord to BeamNext. It is called only from the chord
        /// that has a BeamNext, so each segment is drawn once by its left chord.
        /// </summary>
        private void DrawBeam(MusicNotationChord chord, Color color, float noteWidth)
        {
            var flagCount0 = chord.Duration.FlagCount;
            var flagCount1 = chord.BeamNext.Duration.FlagCount;

            // Both ends sit on the stem x that DrawStem uses: the right side of the head for up
            // stems, the left side for down stems. Each end is 1 px wider outward and lies at the
            // stem-end height.
            Vector2 start = new Vector2(CalculatePositionX(chord.Displacement) + ((noteWidth - 2f) / 2f) * chord.StemDirection - 1f, CalculatePositionY(chord.StemEnd));
            Vector2 end = new Vector2(CalculatePositionX(chord.BeamNext.Displacement) + ((noteWidth - 2f) / 2f) * chord.BeamNext.StemDirection + 1f, CalculatePositionY(chord.BeamNext.StemEnd));
            Vector2 dir = (end - start).normalized;

            int flagDrawCount = Mathf.Max(flagCount0, flagCount1);
            // Full-length beams equal the smaller flag count. For example, an eighth (1 flag)
            // beamed to a sixteenth (2 flags) gives 2 levels, of which 1 spans both chords.
            int straightLineEnds = flagDrawCount - Mathf.Abs(flagCount0 - flagCount1);

            Vector2 offset = new Vector2(0f, 0f);
            // The slanted sprite is used only when the ends differ by more than 1 px in height.
            Sprite beamEndSprite = Mathf.Abs(start.y - end.y) > 1f ? musicView.ScoreSprites.Line : musicView.ScoreSprites.Blank;

            for (int i = 1; i <= flagDrawCount; ++i)
            {
                if (i <= straightLineEnds)
                {
                    commands.Add(RenderCommand.DrawLineSlantedH(rect.min + start + offset, rect.min + end + offset, 2f * 3.75f, color, beamEndSprite));
                }
                else
                {
                    const float LINE_WIDTH = 18f;

                    bool beamEndsLeft = chord.BeamPrevious == null;
                    if (i <= flagCount0 && (beamEndsLeft || flagCount0 > chord.BeamPrevious.Duration.FlagCount))
                    {
                        // Dividing by dir.x makes the stub cover exactly 18 px horizontally,
                        // whatever the slope.
                        Vector2 tick = dir * (LINE_WIDTH / Vector2.Dot(dir, Vector2.right));
                        commands.Add(RenderCommand.DrawLineSlantedH(rect.min + start + offset, rect.min + start + tick + offset, 2f * 3.75f, color, beamEndSprite));
                    }

                    // A right stub is drawn only on the last pair of a group. Inner pairs leave
                    // extra levels to the next chord's own call.
                    bool beamEndsRight = chord.BeamNext.BeamNext == null;
                    if (i <= flagCount1 && beamEndsRight)
                    {
                        Vector2 tick = -dir * (LINE_WIDTH / Vector2.Dot(-dir, Vector2.left));
                        commands.Add(RenderCommand.DrawLineSlantedH(rect.min + end + tick + offset, rect.min + end + offset, 2f * 3.75f, color, beamEndSprite));
                    }
                }

                // Each further beam level moves 11.25 px, three quarters of a line unit, back
                // toward the note heads.
                start += new Vector2(0f, -11.25f) * chord.BeamNext.StemDirection;
                end += new Vector2(0f, -11.25f) * chord.BeamNext.StemDirection;
            }
        }

        /// <summary>
        /// Puts a dot 8 px right of the head, in the space above the given line (space * 15 + 7.5).
        /// It is pushed another head width right when an up-stem chord has a displaced head, and 6
        /// px more when an up-stem chord has a flag.
        /// </summary>
        private void DrawDotSprite(MusicNotationChord chord, float noteWidth, int space, Color color)
        {
            Vector2 position = new Vector2(CalculatePositionX(chord.Displacement) + noteWidth * 0.5f + 6f, space * 15f + 7.5f);
            position += new Vector2((noteWidth * ((chord.StemDirection == 1 && chord.HasOffset != 0) ? 1 : 0)) + 2f, 0f);

            // Shift dot to the right if there is a flag as well.
            if (chord.HasFlag && chord.StemDirection == 1)
            {
                position += new Vector2(6f, 0f);
            }

            commands.Add(RenderCommand.DrawSprite(musicView.ScoreSprites.Dot, rect.min + position, musicView.ScoreSprites.Dot.GetSize() * 0.5f, color));
        }

        /// <summary>
        /// Draws one sprite for 1 to 3 flags at the stem end. Up stems hang it downward and right
        /// of the point. Down stems use the vertically flipped sprite offset upward.
        /// </summary>
        private void DrawFlags(int flagCount, Vector2 flagPosition, int beamDirection, Color noteColor)
        {
            if (flagCount == 0) return;

            flagCount = Mathf.Clamp(flagCount, 1, 3);
            int flagIndex = flagCount - 1;
            if (beamDirection == 1)
            {
                var size = musicView.ScoreSprites.Flags[flagIndex].GetSize() * 0.5f;
                commands.Add(RenderCommand.DrawSprite(musicView.ScoreSprites.Flags[flagIndex], flagPosition + new Vector2(size.x * 0.5f, -size.y * 0.5f), size, noteColor));
            }
            else
            {
                var size = musicView.ScoreSprites.Flags[flagIndex].GetSize() * 0.5f;
                commands.Add(RenderCommand.DrawSpriteFlipV(musicView.ScoreSprites.Flags[flagIndex], flagPosition + new Vector2(size.x * 0.5f, size.y * 0.5f), size, noteColor));
            }
        }

        private void DrawLedgerLines(float line, float displacement, float noteWidth, Color noteColor)
        {
            if (line >= 0.5f && line <= 4.5f) return;

            float lineWidth = noteWidth + 8f;
            float x = CalculatePositionX(displacement);

            // The loop walks in half-line steps toward the staff and draws only at whole lines.
            // Line -2 gets ledgers at -2 and -1, and line -0.5 gets none.
            for (float i = line; i < -0.5f; i += 0.5f)
            {
                if (Mathf.Approximately(i - (int)i, 0.0f))
                {
                    float y = CalculatePositionY(i);

                    commands.Add(RenderCommand.DrawLineH(rect.min + new Vector2(x - lineWidth / 2f, y), lineWidth, 2f, noteColor, musicView.ScoreSprites.Blank));
                }
            }
            for (float j = line; j > 4.5f; j -= 0.5f)
            {
                if (Mathf.Approximately(j - (int)j, 0.0f))
                {
                    commands.Add(RenderCommand.DrawLineH(rect.min + new Vector2(x - lineWidth / 2f, CalculatePositionY(j)), lineWidth, 2f, noteColor, musicView.ScoreSprites.Blank));
                }
            }
        }

        /// <summary>
        /// The head's x is the chord's x plus OffsetX times the head width minus 2 px (4 px for
        /// whole notes), plus offsetXTie.
        /// </summary>
        private void DrawNoteHeadSprite(MusicNotationChord chord, int spriteHeadIndex, MusicNotationNote sheetNote, Vector2 noteSize, float offsetXTie, Color noteColor)
        {
            float otherNoteHead = chord.Duration.BaseDuration < 4f ? 2f : 4f;
            commands.Add(RenderCommand.DrawSprite(musicView.ScoreSprites.NoteHeads[spriteHeadIndex], rect.min + new Vector2(CalculatePositionX(sheetNote.Chord.Displacement), CalculatePositionY(sheetNote.Line)) + new Vector2(sheetNote.OffsetX * (noteSize.x - otherNoteHead), 0f) + new Vector2(offsetXTie, 0f), noteSize, noteColor));
        }

        private void DrawRest(float duration, Vector2 position, Color color)
        {
            int restIndex = 0;
            float restY = 0f;

            if (Mathf.Approximately(duration, 4f))
            {
                restIndex = 0;
                restY = CalculatePositionY(3f);
            }
            else if (Mathf.Approximately(duration, 2f))
            {
                restIndex = 1;
                restY = CalculatePositionY(3f);
            }
            else if (Mathf.Approximately(duration, 1f))
            {
                restIndex = 2;
                restY = CalculatePositionY(4f);
            }
            else if (Mathf.Approximately(duration, 0.5f))
            {
                restIndex = 3;
                restY = CalculatePositionY(3f);
            }
            else if (Mathf.Approximately(duration, 0.25f))
            {
                restIndex = 4;
                restY = CalculatePositionY(3f);
            }
            else if (Mathf.Approximately(duration, 0.125f))
            {
                restIndex = 5;
                restY = CalculatePositionY(4f);
            }

            Sprite sprite = musicView.ScoreSprites.Rests[restIndex];
            Vector2 spriteSize = sprite.GetSize() * 0.5f;
            // The y is lowered by half the drawn sprite height from the chosen line.
            Vector2 position2 = rect.min + new Vector2(position.x, restY - spriteSize.y * 0.5f);

            commands.Add(RenderCommand.DrawSprite(sprite, position2, spriteSize, color));
        }

        /// <summary>
        /// Five 2 px lines, 15 px apart, across the full width.
        /// </summary>
        private void DrawStaffLines()
        {
            for (int i = 0; i < 5; i++)
            {
                commands.Add(RenderCommand.DrawLineH(rect.min + new Vector2(0f, i * 15f), rect.width, 2f, color, musicView.ScoreSprites.Blank));
            }
        }

        /// <summary>
        /// Draws nothing and leaves endPosition at zero for chords without notes, with stem
        /// direction 0, or with BaseDuration 4 or more. DrawFlags then places flags from that end
        /// position.
        /// </summary>
        private void DrawStem(MusicNotationChord chord, float noteWidth, Color noteColor, out Vector2 endPosition)
        {
            endPosition = Vector2.zero;

            if (chord.Count == 0) return;

            int stemDir = chord.StemDirection;
            if (stemDir == 0) return;

            if (chord.Duration.BaseDuration >= 4f) return;

            float x = CalculatePositionX(chord.Displacement) + ((noteWidth - 2f) / 2f) * stemDir;
            // The stem starts 2 px past the head center in the stem direction. Its height is
            // negative for down stems.
            Vector2 start = new Vector2(x, CalculatePositionY(chord.StemStart) + 2f * chord.StemDirection);
            Vector2 end = new Vector2(x, CalculatePositionY(chord.StemEnd));
            endPosition = end;

            float stemHeight = end.y - start.y;

            commands.Add(RenderCommand.DrawLineV(rect.min + start, stemHeight, 2f, noteColor, musicView.ScoreSprites.Blank));
        }

        /// <summary>
        /// The arc is bent opposite to stemDirection: -1 passes 1 to RenderCommand.DrawTie and any
        /// other value passes -1.
        /// </summary>
        private void DrawTie(Rect rect, float startX, float startY, float tieWidth, float tieHeight, int stemDirection, Color noteColor)
        {
            if (stemDirection == -1)
            {
                commands.Add(RenderCommand.DrawTie(rect.min + new Vector2(startX, startY), tieWidth, tieHeight, 1, 3f, noteColor, musicView.ScoreSprites.Blank));
            }
            else
            {
                commands.Add(RenderCommand.DrawTie(rect.min + new Vector2(startX, startY), tieWidth, tieHeight, -1, 3f, noteColor, musicView.ScoreSprites.Blank));
            }
        }

        /// <summary>
        /// Draws ties from this chord toward tieNextDisplacement, an x in this measure's space.
        /// That x is negative when the tie comes from the previous measure.
        /// </summary>
        private void DrawTieForChord(MusicNotationChord chord, float tieNextDisplacement, int tieNextStemDirection, int tieNextHasOffset, Color noteColor)
        {
            if (chord.Count == 0)
            {
                return;
            }

            // A tie is 0.8 line units tall (12 px). The 0.25 unit (3.75 px) nudges ties off notes
            // that sit on a line.
            float tieHeight = CalculatePositionY(0.8f) - CalculatePositionY(0f);

            float tieOddNoteHeight = CalculatePositionY(0.25f) - CalculatePositionY(0f);

            if (chord.Count == 1)
            {
                // If just one note, and the tie directions are the same, send it on the way.
                if (chord.StemDirection == tieNextStemDirection)
                {
                    var startX = CalculatePositionX(chord.Displacement) + 2f;
                    // Same-direction single notes run from 2 px right of this chord to 2 px before
                    // the target.
                    var tieWidth = tieNextDisplacement - 2f - startX;
                    var direction = chord.StemDirection;
                    // The tie starts 0.65 units (9.75 px) back from the note furthest from the
                    // center, on the side away from the stem.
                    var startY = CalculatePositionY(chord.LineFurthestFromCenter - direction * 0.65f);
                    DrawTie(rect, startX, startY, tieWidth, tieHeight, direction, noteColor);
                }
                // Otherwise, adjust the direction and position.
                else
                {
                    var currentPos = CalculatePositionX(chord.Displacement);
                    var nextPos = tieNextDisplacement;
                    float tieWidth;
                    // A forward tie clears 16 px on each side, plus room for a dot and displaced
                    // heads, and is at least 8 px wide. A backward tie (target to the left) gets a
                    // width of at most -8 px and is drawn leftward.
                    if (nextPos > currentPos)
                    {
                        currentPos += 16f;
                        nextPos -= 16f;
                        if (chord.Duration.IsDot) currentPos += 2f;
                        if (chord.HasOffset == 1) currentPos += 16f;
                        if (tieNextHasOffset == -1) nextPos -= 16f;
                        tieWidth = Mathf.Max(nextPos - currentPos, 8f);
                    }
                    else
                    {
                        currentPos -= 16f;
                        nextPos += 16f;
                        if (tieNextHasOffset == 1) nextPos += 16f;
                        tieWidth = Mathf.Min(nextPos - currentPos, -8f);
                    }

                    var direction = -1;

                    float tieStartHeight = CalculatePositionY(chord.LineFurthestFromCenter);
                    if (Mathf.Approximately(tieStartHeight - Mathf.Floor(tieStartHeight), 0f))
                    {
                        tieStartHeight -= tieOddNoteHeight * direction;
                    }

                    DrawTie(rect, currentPos, tieStartHeight, tieWidth, tieHeight, direction, noteColor);
                }
            }
            else
            {
                // Tie start (multiple notes)
                var currentPos = CalculatePositionX(chord.Displacement);
                var nextPos = tieNextDisplacement;
                float tieWidth = 0f;
                if (nextPos > currentPos)
                {
                    currentPos += 16f;
                    nextPos -= 16f;
                    if (chord.Duration.IsDot) currentPos += 2f;
                    if (chord.HasOffset == 1) currentPos += 16f;
                    if (tieNextHasOffset == -1) nextPos -= 16f;
                    tieWidth = Mathf.Max(nextPos - currentPos, 8f);
                }
                else
                {
                    currentPos -= 16f;
                    nextPos += 16f;
                    if (tieNextHasOffset == 1) nextPos += 16f;
                    tieWidth = Mathf.Min(nextPos - currentPos, -8f);
                }

                float sharedLineTop = chord.LineTop;
                float sharedLineBottom = chord.LineBottom;

                int noteCount = chord.Notes.Count;
                var noteLines = new float[noteCount];
                var noteStartPositions = new float[noteCount];
                var noteDirections = new int[noteCount];
                            
                // For more than three notes, indices from midPoint upward get direction -1. With
                // four notes, midPoint is 2, so indices 0 and 1 get 1 and indices 2 and 3 get -1.
                var midPoint = Mathf.CeilToInt((float)noteCount / 2f); 
                for (int i = 0; i < noteCount; i++)
                {
                    var note = chord.Notes[i];
                    float noteLine = note.Line;
                    noteLines[i] = noteLine;

                    // With three notes or fewer, each note takes -1 if it is closer to LineTop
                    // than to LineBottom, otherwise 1. Equal distances give 1.
                    if (noteCount <= 3)
                    {
                        float distFromTop = Mathf.Abs(noteLine - sharedLineTop);
                        float distFromBottom = Mathf.Abs(noteLine - sharedLineBottom);

                        if (distFromTop < distFromBottom)
                        {
                            noteDirections[i] = -1;
                        }
                        else
                        {
                            noteDirections[i] = 1;
                        }
                    }
                    else
                    {
                        noteDirections[i] = i >= midPoint ? -1 : 1;
                    }
                }

                // Neighbours less than 0.8 line units apart, such as a second at 0.5, get opposite
                // directions so their ties do not overlap.
                if (noteCount >= 3)
                {
                    for (int i = 1; i < noteCount - 1; i++)
                    {
                        float diffTop = Mathf.Abs(noteLines[i] - noteLines[i - 1]);
                        if (diffTop < 0.8f)
                        {
                            noteDirections[i] = -1;
                            noteDirections[i - 1] = 1;
                        }
                        else
                        {
                            float diffBot = Mathf.Abs(noteLines[i] - noteLines[i + 1]);
                            if (diffBot < 0.8f)
                            {
                                noteDirections[i] = 1;
                                noteDirections[i + 1] = -1;
                            }
                        }
                    }
                }

                for (int i = 0; i < noteCount; i++)
                {
                    float lineHeightPos = CalculatePositionY(noteLines[i]);
                    // Notes on a line are moved 3.75 px against their direction, as in the
                    // single-note case.
                    if (Mathf.Approximately(noteLines[i] - Mathf.Floor(noteLines[i]), 0f))
                    {
                        lineHeightPos -= tieOddNoteHeight * noteDirections[i];
                    }

                    noteStartPositions[i] = lineHeightPos;
                }

                for (int i = 0; i < noteCount; i++)
                {
                    // All ties of the chord share the same start x and width and differ only in
                    // height and direction.
                    DrawTie(rect, currentPos, noteStartPositions[i], tieWidth, tieHeight, noteDirections[i], noteColor);
                }
            }
        }

        /// <summary>
        /// Draws the triplet number, with a bracket when the group asks for one, beyond every stem
        /// of the group in the group's stem direction.
        /// </summary>
        private void DrawTriplet(MusicNotationTripletGroup tripletGroup)
        {
            // Get references.
            var x0 = tripletGroup.FirstChord;
            var x1 = tripletGroup.LastChord;
            bool isBracketed = tripletGroup.IsBracketed;

            if (x0 == null || x1 == null) return;

            // Get stem dirs (-1 = down, 1 = up.)
            int groupStemDirection = tripletGroup.StemDirection;
            int stemDir0 = x0.StemDirection;
            int stemDir1 = x1.StemDirection;

            // Find y positions
            var linePosTripletMarker = groupStemDirection * 20f;

            Vector2 size1 = CalculateNoteSize(x0);
            Vector2 size2 = CalculateNoteSize(x1);

            var yMax = CalculatePositionY(5f);
            var yMin = CalculatePositionY(-1f);

            // Find highest chord in triplet group
            foreach (var chord in tripletGroup.Chords)
            {
                var yEnd = CalculatePositionY(chord.StemEnd);
                var yStart = CalculatePositionY(chord.StemStart);

                if (chord.StemDirection == 1)
                {
                    if (yEnd > yMax) yMax = yEnd;
                    if (yStart < yMin) yMin = yStart;
                }
                else 
                {
                    if (yEnd < yMin) yMin = yEnd;
                    if (yStart > yMax) yMax = yStart;
                }
            }

            yMax += 10f;
            yMin -= 10f;

            // End markers
            var y0 = CalculatePositionY(x0.StemEnd);
            var y1 = CalculatePositionY(x1.StemEnd);

            // Define start/end
            Vector2 start = new Vector2(CalculatePositionX(x0.Displacement) + ((size1.x - 2f) / 2f) * stemDir0 - 1, y0 + linePosTripletMarker);
            Vector2 end = new Vector2(CalculatePositionX(x1.Displacement) + ((size2.x - 2f) / 2f) * stemDir1 + 1, y1 + linePosTripletMarker);

            // The marker line is pushed to at least yMax for up groups, or at most yMin for down
            // groups, so it clears every stem with 10 px to spare.
            if (groupStemDirection == 1)
            {
                var y = yMax;
                if (start.y < y) start.y = y;
                if (end.y < y) end.y = y;
            }
            else
            {
                var y = yMin;
                if (start.y > y) start.y = y;
                if (end.y > y) end.y = y;
            }

            // Draw
            if (isBracketed)
            {
                float startOffset = 0;
                float endOffset = 0;
                // An up-stem first chord extends the bracket left over its head, and a down-stem
                // last chord extends it right over its head.
                if (stemDir0 == 1) startOffset = -size1.x + 2;
                if (stemDir1 ==-1) endOffset = size2.x - 2;

                var pos = DrawTripletBracket(start, end, groupStemDirection, startOffset, endOffset, color);
                DrawTripletSprite(rect.min + pos, color);
            }
            else
            {
                var pos = start + (end - start) * 0.5f;
                DrawTripletSprite(rect.min + pos, color);
            }
        }

        /// <summary>
        /// Draws two slanted halves with a 16 px gap in the middle for the number, and 8 px end
        /// marks that point back toward the notes. It returns the gap's center in unshifted
        /// coordinates, and the caller adds rect.min.
        /// </summary>
        private Vector2 DrawTripletBracket(Vector2 start, Vector2 end, int stemDirection, float startOffset, float endOffset, Color color)
        {
            const int STEP = 16;           // Width of center gap, in px.
            const int END_OFFSET = 8;      // Vertical offset of end marks, in px.

            // Left/right segments
            Vector2 dir;

            // With both ends at the same x, the bracket goes horizontal and spans 16 px to each
            // side.
            if (Mathf.Approximately(start.x, end.x))
            {
                dir = Vector2.right;
                startOffset = -16;
                endOffset = 16;
            }
            else
            {
                dir = (end - start).normalized;
            }

            // Moving d * slope along dir shifts x by exactly d, so offsets and the gap are
            // horizontal pixel widths.
            float slope = 1f / Vector2.Dot(Vector2.right, dir);

            Vector2 LStart = start + dir * startOffset * slope;
            Vector2 REnd = end + (dir * endOffset) * slope;
            Vector2 mid = LStart + (REnd - LStart) * 0.5f;
            Vector2 LEnd = mid - dir * STEP * 0.5f * slope;
            Vector2 RStart = mid + dir * STEP * 0.5f * slope;

            // The slanted sprite is used only when the bracket ends differ by more than 1 px in
            // height.
            Sprite seg = Mathf.Abs(LStart.y - REnd.y) > 1f ? musicView.ScoreSprites.LineSmall : musicView.ScoreSprites.Blank;

            commands.Add(RenderCommand.DrawLineSlantedH(rect.min + LStart, rect.min + LEnd, 2f, color, seg));
            commands.Add(RenderCommand.DrawLineSlantedH(rect.min + RStart, rect.min + REnd, 2f, color, seg));

            // Vertical end markers
            commands.Add(RenderCommand.DrawLineV(rect.min + LStart + new Vector2(1, 0), -END_OFFSET * stemDirection, 2f, color, musicView.ScoreSprites.Blank));
            commands.Add(RenderCommand.DrawLineV(rect.min + REnd - new Vector2(1, 0), -END_OFFSET * stemDirection, 2f, color, musicView.ScoreSprites.Blank));

            return mid;
        }

        private void DrawTripletSprite(Vector2 position, Color color)
        {
            var triplet = musicView.ScoreSprites.Triplet;
            // The triplet sprite is drawn at 0.75 of its size, larger than the 0.5 used elsewhere.
            var size = triplet.GetSize() * 0.75f;
            commands.Add(RenderCommand.DrawSprite(triplet, position, size, color));
        }

        /// <summary>
        /// Rebuilds the command list from scratch, in this order: staff, barlines, clef, key
        /// signature, then either a whole rest or every chord's parts, and finally the triplets. It
        /// also records this measure's last chord for the next measure's ties.
        /// </summary>
        private void PrepareRenderingCommands()
        {
            commands.Clear();

            if (notationMeasure == null)
            {
                return;
            }

            // All drawing is offset by the rect's lower-left corner, taken once per preparation.
            rect = GetPixelAdjustedRect();

            DrawStaffLines();
            DrawBarLines();

            if (measureNumber == 1)
            {
                // Fixed clef anchor positions and a 0.467 scale, tuned separately for the treble
                // and bass sprites.
                Vector2 clefLoc = clefIndex == 0 ? new Vector2(33.5f, 28.25f) : new Vector2(34.2f, 34f);
                Vector2 clefSize = musicView.ScoreSprites.Clefs[clefIndex].GetSize()*0.467f;

                commands.Add(RenderCommand.DrawSprite(musicView.ScoreSprites.Clefs[clefIndex], rect.min + clefLoc, clefSize, color));

                // Only a treble clef flagged as transposed gets the octave sprite, placed below
                // the clef.
                if (clefIndex == 0 && transposeClef)
                {
                    commands.Add(RenderCommand.DrawSprite(
                        musicView.ScoreSprites.Octave,
                        rect.min + clefLoc + new Vector2(-2, -clefSize.y*0.55f-1f),
                        musicView.ScoreSprites.Octave.GetSize()*0.5f,
                        color));
                }
            }

            // Draw sharps or flats in the key signature.
            if (keySignatureAccidentalPositions != null)
            {
                float keySignatureOffsetX = 0f;

                // The last entry of extraMargins is the key signature's own size, so only the
                // entries before it (the clef on measure 1) shift its start.
                for (int j = 0; j < extraMargins.Count - 1; ++j)
                {
                    keySignatureOffsetX += extraMargins[j];
                }

                for (int i = 0; i < keySignatureAccidentalPositions.Count; ++i)
                {
                    // For example, on measure 1 in treble with sharps, the first accidental is at
                    // 44 + 15 + 10 = 69 px and the second at 69 + 18 = 87 px.
                    float accidentalX = keySignatureOffsetX + 15f + 10f + i * keySignatureAccidentalGap;
                    var line = keySignatureAccidentalPositions[i];
                    var y = CalculatePositionY(line);
                    var position = rect.min + new Vector2(accidentalX, y);
                    DrawAccidentSprite(keySignatureAccidentalsType, position, color);
                }
            }

            // An empty measure gets one centered whole rest and returns early. It then records no
            // last chord and draws no triplets.
            if (notationMeasure.IsEmpty)
            {
                var x = CalculateWholeNoteRestPositionX();
                DrawRest(4f, new Vector2(x, 0), color);
                return;
            }
            else
            {
                foreach (var chord in notationMeasure.Chords)
                {
                    // A chord's DebugColor, when set, overrides the measure color for heads, dots,
                    // rests, ledger lines, accidentals and ties.
                    var currentColor = chord.DebugColor ?? color;

                    MusicNotationDuration duration = chord.Duration;
                    float displacement = 0f;
                    // Both calls get the same argument, so this offset is zero and heads sit at
                    // the chord's x.
                    float tieOffsetX = CalculatePositionX(displacement) - CalculatePositionX(0f);
                    int noteHeadIndex = duration.NoteHeadIndex;
                    Vector2 noteSize = CalculateNoteSize(chord);

                    foreach (var note in chord.Notes)
                    {
                        DrawNoteHeadSprite(chord, noteHeadIndex, note, noteSize, tieOffsetX, currentColor);
                    }

                    var dots = chord.Dots;
                    foreach (int space in dots)
                    {
                        DrawDotSprite(chord, noteSize.x, space, currentColor);
                    }

                    if (chord.Duration.IsRest)
                    {
                        DrawRest(chord.Duration.BaseDuration, new Vector2(CalculatePositionX(chord.Displacement), 0f), currentColor);
                    }
                    else
                    {
                        // Ledger lines are checked for both the top and bottom note, covering
                        // chords that reach outside the staff on either side.
                        DrawLedgerLines(chord.LineTop, chord.Displacement, noteSize.x, currentColor);
                        DrawLedgerLines(chord.LineBottom, chord.Displacement, noteSize.x, currentColor);

                        DrawAccidents(chord, noteSize.x, currentColor);

                        if (chord.TieNext != null)
                        {
                            var tieNextDisplacement = CalculatePositionX(chord.TieNext.Displacement);
                            var tieNextStemDirection = chord.TieNext.StemDirection;
                            var tieNextHasOffset = chord.TieNext.HasOffset;

                            DrawTieForChord(chord, tieNextDisplacement, tieNextStemDirection, tieNextHasOffset, currentColor);
                        }

                        // A tie coming from the previous measure targets the previous measure's
                        // last chord, which lies lastNoteDistanceFromEnd px to the left of this
                        // measure's start.
                        if (chord.TieWithPreviousMeasure && previousMeasure != null && previousMeasure.lastChord != null)
                        {
                            var tieNextDisplacement = -previousMeasure.lastNoteDistanceFromEnd;
                            var tieNextStemDirection = previousMeasure.lastChord.StemDirection;
                            var tieNextHasOffset = previousMeasure.lastChord.HasOffset;

                            DrawTieForChord(chord, tieNextDisplacement, tieNextStemDirection, tieNextHasOffset, currentColor);
                        }

                        Vector2 stemEnd;
                        DrawStem(chord, noteSize.x, color, out stemEnd);

                        int flagCount = chord.Duration.FlagCount;
                        if (flagCount > 0)
                        {
                            // Beamed chords draw their beam from the left chord of each pair.
                            // Flags are drawn only for chords outside any beam.
                            if (chord.BeamNext != null)
                            {
                                DrawBeam(chord, color, noteSize.x);
                            }
                            else if (chord.BeamPrevious == null)
                            {
                                DrawFlags(flagCount, rect.min + stemEnd, chord.StemDirection, color);
                            }
                        }
                    }
                }
            }

            // Keep track of last chord played for ties with next measure.
            if (notationMeasure.Chords.Count > 0)
            {
                // The next measure reads these two values to draw a tie back across the barline.
                lastChord = notationMeasure.Chords[notationMeasure.Chords.Count - 1];
                // Measured from the right edge: with width 300 and the last chord at x 260 it
                // stores 40, and the next measure aims its tie at x -40.
                lastNoteDistanceFromEnd = width - CalculatePositionX(lastChord.Displacement);
            }

            // Triplet Groups
            foreach (var tripletGroup in notationMeasure.TripletGroups)
            {
                // Triplets are drawn last, after every stem end has its final value.
                DrawTriplet(tripletGroup);
            }
        }

        /// <summary>
        /// Template for chord-symbol labels. Clones share its parent, and it is destroyed once the
        /// harmonies are placed.
        /// </summary>
        [SerializeField]
        private Text chordPrototype = null;

        /// <summary>
        /// Draw list filled by PrepareRenderingCommands and replayed by OnPopulateMesh, in order.
        /// </summary>
        private readonly List<RenderCommand> commands = new List<RenderCommand>();

        private int clefIndex;

        [SerializeField]
        private Text denominatorLabel = null;

        [SerializeField]
        private GameObject indianNoteNamesParent = null;

        /// <summary>
        /// Set in Initialize when this is the song's final measure. It picks the closing barline
        /// and the trailing layout bucket.
        /// </summary>
        private bool isLastMeasure = false;

        // Key Signature
        private List<float> keySignatureAccidentalPositions = null;

        /// <summary>
        /// 1 for sharps, -1 for flats. It is meaningful only while keySignatureAccidentalPositions
        /// is not null.
        /// </summary>
        private int keySignatureAccidentalsType;

        /// <summary>
        /// Horizontal distance between key-signature accidentals: 18 px for sharps, 13 px for
        /// flats.
        /// </summary>
        private float keySignatureAccidentalGap = 10f;

        /// <summary>
        /// Last chord of this measure, read by the next measure for ties. It stays null for empty
        /// measures.
        /// </summary>
        private MusicNotationChord lastChord = null;

        /// <summary>
        /// Pixel distance from this measure's right edge to its last chord's x.
        /// </summary>
        private float lastNoteDistanceFromEnd = 0f;

        private int measureNumber = 0;

        [SerializeField]
        private Text measureNumberLabel = null;

        /// <summary>
        /// The notation for this measure, channel and transposition. PrepareRenderingCommands draws
        /// nothing while it is null.
        /// </summary>
        private MusicNotationMeasure notationMeasure = null;

        [SerializeField]
        private Text noteNamePrototype = null;

        [SerializeField]
        private Text numeratorLabel = null;

        // Previous measure is used for tying across measures.
        private MusicViewMeasureScore previousMeasure = null;

        // Extra Margins
        private List<float> extraMargins = new List<float>();

        /// <summary>
        /// Pixel-adjusted rect captured in PrepareRenderingCommands. Every draw position is offset
        /// by its min corner.
        /// </summary>
        private Rect rect;

        /// <summary>
        /// When set on a treble clef, an octave sprite is drawn below the clef on measure 1.
        /// </summary>
        private bool transposeClef = false;

        [SerializeField]
        private GameObject westernNoteNamesParent = null;
    }
}
