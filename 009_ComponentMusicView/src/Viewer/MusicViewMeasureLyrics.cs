/*
 * Lays out one measure of the lyrics strip and draws its bar line. Initialize collects start times
 * from the chord columns, chord names and words, and turns each start into a bucket as wide as its
 * widest text or its share of the beats. It adds the bucket widths into the measure's size, then
 * clones the chord and word prototypes into labels at those times. ChangeHighlight recolors only
 * the word labels kept in lyricLabels, and OnPopulateMesh draws only the bar line. Initialize has
 * to run first, since it sets musicView, fills the label list and destroys the prototypes it
 * clones.
 */
using System.Collections.Generic;
using Component_MusicView.Helpers;
using Component_MusicView.Notation;
using UnityEngine;
using UnityEngine.UI;

namespace Component_MusicView.Viewer
{
    /// <summary>
    /// One measure of the lyrics strip: chord names on one row and the sung words on another, each
    /// starting where its time falls. A bucket starts at every chord column and every word, wide
    /// enough for the texts starting there and for its share of the measure's beats; the words
    /// light up as they are reached.
    /// </summary>
    public class MusicViewMeasureLyrics : MusicViewMeasure
    {
        /// <summary>
        /// Padding before the first bucket and after the last.
        /// </summary>
        private const float Margin = 10f;
        /// <summary>
        /// Gap added after the widest text at a start, so neighbouring texts do not touch.
        /// </summary>
        private const float Spacing = 12f;

        [SerializeField]
        private Text chordPrototype;

        [SerializeField]
        private Text lyricsPrototype;

        /// <summary>
        /// The least room for a quarter-note beat, so that measures keep some time proportion.
        /// </summary>
        [SerializeField]
        private float minimumBeatWidth = 30f;

        /// <summary>
        /// Each word's start displacement paired with its label; ChangeHighlight compares the
        /// progress with the key.
        /// </summary>
        private readonly List<KeyValuePair<float, Text>> lyricLabels = new List<KeyValuePair<float, Text>>();
        private Color lyricsColor;
        /// <summary>
        /// Starts at -1, below any displacement, so the first call with a progress of 0 or more
        /// always recolors.
        /// </summary>
        private float highlight = -1f;

        public override Texture mainTexture
        {
            get { return musicView != null ? musicView.ScoreSprites.Blank.texture : null; }
        }

        /// <summary>
        /// Progress uses the same 0-to-1 displacement scale as the label keys. Words starting at or
        /// before it take the theme color, the rest the prototype's color. For example, progress
        /// 0.5 lights words at 0 and 0.5 but not one at 0.75.
        /// </summary>
        public override void ChangeHighlight(float progress)
        {
            // An unchanged progress returns early, so repeated calls with the same value do not
            // touch every label's color.
            if (Mathf.Approximately(progress, highlight))
            {
                return;
            }

            highlight = progress;
            foreach (KeyValuePair<float, Text> label in lyricLabels)
            {
                label.Value.color = progress >= label.Key ? musicView.themeColor : lyricsColor;
            }
        }

        public override float Initialize(MusicView musicView, MusicViewMeasure previousMeasure, float x, MusicNotationSong notation, int measure, int channel, int transpose, float scaleFactor, bool isBass, bool isTransposed)
        {
            this.musicView = musicView;
            useLegacyMeshGeneration = false;
            this.x = x;

            // The measure number is 1-based, while the notation lookups take 0-based indexes,
            // hence measure - 1.
            MusicNotationMeasure notationMeasure = notation.GetNotation(channel, transpose, measure - 1, isBass);
            // Several lyric tracks: the one playing with this channel; otherwise the only one.
            int track = notation.HasMultiTrackLyrics ? notation.GetTrackWithMostEventsFromChannel(channel) : -1;
            IList<MusicNotationLyrics> lyrics = notation.GetLyrics(track, channel, measure - 1);
            IList<MusicNotationHarmony> harmonies = notationMeasure.Harmonies;

            // Bucket starts: the chord columns and the words, in time order.
            var starts = new SortedDictionary<float, float>();
            // At least one column, so a measure with no chord subdivisions still gets a bucket at
            // 0. With 4 columns the starts are 0, 0.25, 0.5 and 0.75, each with no text width.
            int columns = Mathf.Max(notationMeasure.ChordSubdivisions, 1);
            for (int i = 0; i < columns; i++)
            {
                AddStart(starts, i / (float)columns, 0f);
            }

            foreach (MusicNotationHarmony harmony in harmonies)
            {
                // A chord and a word at the same displacement share one start, which keeps the
                // wider of the two texts.
                AddStart(starts, harmony.Displacement, TextMeasurements.Get(chordPrototype, harmony.Chord, scaleFactor));
            }

            foreach (MusicNotationLyrics lyric in lyrics)
            {
                AddStart(starts, lyric.Displacement, TextMeasurements.Get(lyricsPrototype, lyric.Text, scaleFactor));
            }

            // SortedDictionary keys come out in ascending order, so each bucket runs to the next
            // start and the last one runs to 1.
            var displacements = new List<float>(starts.Keys);
            float beats = notationMeasure.TimeSignature.Beats;
            width = 0f;
            for (int i = 0; i < displacements.Count; i++)
            {
                float start = displacements[i];
                float end = i + 1 < displacements.Count ? displacements[i + 1] : 1f;
                // Right is the larger of the text room and the time room. For example, with 4
                // beats, starts at 0 and 0.5 and a 40-wide text at 0: max(40 + 12, 0.5 * 4 * 30 =
                // 60) = 60.
                var bucket = new MusicViewMeasureBucket
                {
                    DisplacementStart = start,
                    DisplacementEnd = end,
                    Left = i == 0 ? Margin : 0f,
                    Right = Mathf.Max(starts[start] + Spacing, (end - start) * beats * minimumBeatWidth)
                };
                Buckets.Add(bucket);
                width += bucket.Size;
            }

            // The closing margin goes on the last bucket, so the buckets still add up to width; a
            // last bucket always exists because column 0 always adds a start.
            Buckets[Buckets.Count - 1].Right += Margin;
            width += Margin;
            contentStart = Margin;
            // The content span is the strip between the two margins.
            contentWidth = width - Margin - Margin;

            RectTransform rectTransformMeasure = GetComponent<RectTransform>();
            rectTransformMeasure.anchoredPosition = new Vector2(x, rectTransformMeasure.anchoredPosition.y);
            rectTransformMeasure.sizeDelta = new Vector2(width, rectTransformMeasure.sizeDelta.y);
            // The width is written first and the height is read back; the vertical size is left as
            // the RectTransform already has it.
            height = rectTransformMeasure.rect.height;

            foreach (MusicNotationHarmony harmony in harmonies)
            {
                // Chord labels are not kept, since only words change color.
                CreateLabel(chordPrototype, harmony.Chord, harmony.Displacement);
            }

            lyricsColor = lyricsPrototype.color;
            foreach (MusicNotationLyrics lyric in lyrics)
            {
                lyricLabels.Add(new KeyValuePair<float, Text>(lyric.Displacement, CreateLabel(lyricsPrototype, lyric.Text, lyric.Displacement)));
            }

            // Destroyed only after every clone is made, because CreateLabel instantiates from
            // them.
            Destroy(chordPrototype.gameObject);
            Destroy(lyricsPrototype.gameObject);

            SetAllDirty();

            return width;
        }

        /// <summary>
        /// The bar line at the right edge.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            // Nothing is drawn until Initialize has set musicView.
            if (musicView == null)
            {
                return;
            }

            Rect rect = GetPixelAdjustedRect();
            vh.DrawLineV(rect.min + new Vector2(rect.width - 1f, 0f), rect.height, 2f, color, musicView.ScoreSprites.Blank);
        }

        private static void AddStart(SortedDictionary<float, float> starts, float displacement, float textWidth)
        {
            float widest;
            // Keeps the widest text per start; a new start takes the given width, which is 0 for a
            // bare chord column.
            starts[displacement] = starts.TryGetValue(displacement, out widest) ? Mathf.Max(widest, textWidth) : textWidth;
        }

        private Text CreateLabel(Text prototype, string text, float displacement)
        {
            var label = Instantiate(prototype.gameObject).GetComponent<Text>();
            label.transform.SetParent(prototype.transform.parent, false);
            // Only x comes from the displacement; y and z are copied from the prototype, so each
            // label stays on its prototype's row.
            label.transform.localPosition = new Vector3(CalculatePositionX(displacement), prototype.transform.localPosition.y, prototype.transform.localPosition.z);
            label.text = text;
            return label;
        }
    }
}
