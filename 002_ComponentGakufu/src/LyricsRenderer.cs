/*
 * Collects lyric syllables note by note and later draws hyphens between syllables of a word and
 * extender lines after held syllables. AddIfNeeded is called per note in reading order: it creates
 * and places a LyricView per lyric, picks its lane, and tracks open words and extenders in
 * dictionaries keyed by staff and lane. Render runs after all notes are added; it closes extenders
 * still open, then draws onto measure canvases. Clear resets every collection for another pass.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Component_MusicXml;
using Component_Vector;

namespace Component_Gakufu
{
    public class LyricsRenderer
    {
        /// <summary>
        /// Syllables of one hyphenated word in order; only words closed by an End syllable are
        /// drawn.
        /// </summary>
        private class Word
        {
            public readonly List<LyricView> Syllables = new List<LyricView>();
        }

        /// <summary>
        /// Stop stays null when no later lyric in the same staff and lane arrives.
        /// </summary>
        private class Extender
        {
            public int Lane;
            public LyricView Start;
            public LyricView Stop;
        }

        public void AddIfNeeded(MusicFont musicFont, Note note, NoteView noteView)
        {
            if (note.Lyrics == null || note.Lyrics.Length == 0)
                return;

            for (int i = 0; i < note.Lyrics.Length; i++)
            {
                Lyric lyric = note.Lyrics[i];

                string text = lyric.GetText();
                int layoutLine = i;
                
                // The layout line may be based off the number or name.
                string nameAndNumber = lyric.GetNameAndNumber();
                // The first note carrying a given name or number fixes its lane to that lyric's
                // index; later lyrics with the same name or number reuse it even at a different
                // index.
                if (!string.IsNullOrEmpty(nameAndNumber))
                {
                    if (lanes.ContainsKey(nameAndNumber))
                    {
                        layoutLine = lanes[nameAndNumber];
                    }
                    else
                    {
                        lanes[nameAndNumber] = i;
                    }
                }

                LyricView lyricView = new LyricView(musicFont, text, noteView);
                lyricView.LaneIndex = layoutLine;
                lyricView.Staff = noteView.FirstNotehead.Staff;
                lyricView.Position.x = 18.5f;
                lyricView.Position.y = lyricView.Staff.Middle;
                if (lyric.Position.DefaultY != null)
                {
                    // default-y is in tenths of a space from the staff top, positive upward:
                    // DefaultY -80 with SpaceHeight 20 gives Top + 160.
                    lyricView.OverrideY = lyricView.Staff.Top - lyric.Position.DefaultY.Value * 0.1f * musicFont.SpaceHeight;
                }
                noteView.MeasureView.LyricViews.Add(lyricView);
                noteView.StaffView.Items.Add(lyricView);

                // Keying by staff and lane keeps separate verses and staves from linking to each
                // other.
                string key = CalculateKey(noteView.FirstNotehead.StaffIndex, layoutLine);
                Syllabic syllabic = lyric.GetSyllabic();
                if (syllabic != Syllabic.None)
                {
                    AddSyllabic(key, lyricView, syllabic);
                }

                // An open extender on this key ends here; closing it before opening a new one lets
                // a lyric both end one extender and start the next.
                if (extendersTemporary.TryGetValue(key, out Extender extender))
                {
                    extender.Stop = lyricView;
                    extenders.Add(extender);
                    extendersTemporary.Remove(key);
                }

                if (lyric.Extend != null)
                {
                    Extender newExtender = new Extender()
                    {
                        Start = lyricView,
                        Lane = layoutLine
                    };
                    extendersTemporary[key] = newExtender;
                }
            }
        }

        public void Clear()
        {
            words.Clear();
            wordsTemporary.Clear();
            extenders.Clear();
            extendersTemporary.Clear();
            lanes.Clear();
        }

        /// <summary>
        /// Must follow every AddIfNeeded call of the pass, since extenders still open are drawn
        /// without an end lyric.
        /// </summary>
        public void Render(MusicFont musicFont)
        {
            CloseRemainingExtenders();

            float hyphenThickness = musicFont.SpaceHeight * musicFont.EngravingDefaults.LyricLineThickness * 0.75f;
            float hyphenWidth = 15f;

            foreach (Word word in words)
            {
                if (word.Syllables.Count > 1)
                {
                    // Each pair of neighbouring syllables gets one hyphen, drawn on the first
                    // syllable's measure.
                    for (int i = 0; i < word.Syllables.Count - 1; i++)
                    {
                        LyricView syllable = word.Syllables[i];
                        LyricView nextSyllable = word.Syllables[i + 1];
                        // Points are in measure coordinates; the end adds the distance to the next
                        // syllable's measure so a hyphen can cross a barline.
                        Vector2 hyphenStart = new Vector2(syllable.Right, syllable.Position.y) + syllable.NoteView.Position + syllable.NoteView.Column.Position;
                        Vector2 hyphenEnd = new Vector2(nextSyllable.Left, nextSyllable.Position.y) + nextSyllable.NoteView.Position + nextSyllable.NoteView.Column.Position;

                        MeasureView measureView = syllable.NoteView.MeasureView;
                        hyphenEnd.x += measureView.DistanceTo(nextSyllable.NoteView.MeasureView);

                        // When the next measure starts another system, the hyphen is clipped to
                        // this measure's right edge.
                        bool drawToEndOfMeasure =
                            measureView.NextMeasureView != null &&
                            measureView.System != measureView.NextMeasureView.System &&
                            hyphenEnd.x > measureView.Width;

                        if (drawToEndOfMeasure)
                        {
                            hyphenEnd.x = measureView.Width;
                        }

                        // A 15-unit dash centred between syllables and raised 0.35 spaces: start
                        // 100 and end 160 give 122.5 to 137.5.
                        Vector2 hyphenMiddle = new Vector2((hyphenStart.x + hyphenEnd.x) * 0.5f, hyphenStart.y);
                        Vector2 hyphenStartAdjust = hyphenMiddle;
                        hyphenMiddle.x -= hyphenWidth * 0.5f;
                        hyphenStartAdjust.x += hyphenWidth * 0.5f;
                        hyphenMiddle.y -= musicFont.SpaceHeight * 0.35f;
                        hyphenStartAdjust.y = hyphenMiddle.y;

                        if (drawToEndOfMeasure)
                        {
                            // When a syllable is at the very end of a measure, the end of the
                            // hyphen appears to be on the next measure, but the drawing is actually
                            // being done on the current measure, so we need to adjust accordingly.
                            float offset = musicFont.SpaceHeight;
                            hyphenMiddle.x -= offset;
                            hyphenStartAdjust.x -= offset;
                        }

                        measureView.VectorCanvas.Add(VectorLine.Horizontal(hyphenMiddle, hyphenStartAdjust, hyphenThickness));

                    }
                }
            }

            foreach (Extender extender in extenders)
            {
                LyricView extenderStart = extender.Start;
                MeasureView measureView = extenderStart.NoteView.MeasureView;
                MeasureView usedMeasureView = measureView;
                // Starts 44 units left of the start syllable's right edge.
                Vector2 extenderEnd1 = new Vector2(extenderStart.Right - 44f, extenderStart.Position.y) + extenderStart.NoteView.Position + extenderStart.NoteView.Column.Position;
                Vector2 extenderEnd2 = extenderEnd1;

                if (extender.Stop != null)
                {
                    LyricView extenderStop = extender.Stop;
                    usedMeasureView = extenderStop.NoteView.MeasureView;
                    // Ends 37 units past the column before the stop lyric; in a first column it
                    // uses the previous measure's last column, and with no previous measure it
                    // ends at the stop lyric's left edge.
                    if (extenderStop.NoteView.Column.PreviousColumn != null)
                    {
                        extenderEnd2.x = extenderStop.NoteView.Column.PreviousColumn.Position.x + 37f;
                    }
                    else if (extenderStop.NoteView.MeasureView.PrevMeasureView != null)
                    {
                        MeasureColumnView lastColumnView = extenderStop.NoteView.MeasureView.PrevMeasureView.Columns.LastOrDefault();
                        if (lastColumnView != null)
                        {
                            usedMeasureView = lastColumnView.MeasureView;
                            extenderEnd2.x = lastColumnView.Position.x + 37f;
                        }
                    }
                    else
                    {
                        extenderEnd2.x = extenderStop.Left + extenderStop.NoteView.Position.x + extenderStop.NoteView.Column.Position.x;
                    }
                }
                else
                {
                    // Without an end lyric the line runs to its measure's last column; starting in
                    // that column leaves both ends equal.
                    MeasureColumnView columnView = extenderStart.NoteView.Column;
                    MeasureColumnView lastColumnView = extenderStart.NoteView.MeasureView.Columns.LastOrDefault();
                    if (lastColumnView != null && columnView != lastColumnView)
                    {
                        extenderEnd2.x = lastColumnView.Position.x + 37f;
                    }
                }

                float hyphenThickness2 = hyphenThickness;
                // The callback gets a measure and local start and end points, and draws each as a
                // horizontal line at lyric-line thickness.
                MeasureView.RenderMultiMeasureSpan(
                    measureView, extenderEnd1, usedMeasureView, extenderEnd2, -musicFont.SpaceHeight * 1.25f, -musicFont.SpaceHeight * 0.5f, (m, s, e, i, c) =>
                {
                    m.VectorCanvas.Add(VectorLine.Horizontal(s, e, hyphenThickness2));
                });
            }
        }

        /// <summary>
        /// For example "0_1" for staff 0, lane 1.
        /// </summary>
        private static string CalculateKey(int staffIndex, int lyricIndex)
        {
            string key = staffIndex + "_" + lyricIndex;
            return key;
        }

        /// <summary>
        /// Begin always starts a new word, discarding an unfinished one; Middle and End do nothing
        /// without an open word, and End moves the finished word to words. Other values change
        /// nothing.
        /// </summary>
        private void AddSyllabic(string key, LyricView lyricView, Syllabic syllabic)
        {
            bool keyContained = wordsTemporary.ContainsKey(key);
            if (syllabic == Syllabic.Begin)
            {
                Word word = new Word();
                word.Syllables.Add(lyricView);
                wordsTemporary[key] = word;
                return;
            }
            if (syllabic == Syllabic.Middle)
            {
                if (keyContained)
                {
                    wordsTemporary[key].Syllables.Add(lyricView);
                    return;
                }
            }
            else if (syllabic == Syllabic.End)
            {
                if (keyContained)
                {
                    Word word = wordsTemporary[key];
                    word.Syllables.Add(lyricView);
                    words.Add(word);
                    wordsTemporary.Remove(key);
                }
            }
        }

        /// <summary>
        /// Kept with a null Stop so Render still draws them.
        /// </summary>
        private void CloseRemainingExtenders()
        {
            foreach (KeyValuePair<string, Extender> keyValuePair in extendersTemporary)
            {
                extenders.Add(keyValuePair.Value);
            }
            extendersTemporary.Clear();
        }

        /// <summary>
        /// words and extenders hold finished items; the Temporary dictionaries hold open ones;
        /// lanes maps name or number to lane.
        /// </summary>
        private readonly List<Word> words = new List<Word> ();
        private readonly Dictionary<string, Word> wordsTemporary = new Dictionary<string, Word>();
        private readonly List<Extender> extenders = new List<Extender>();
        private readonly Dictionary<string, Extender> extendersTemporary = new Dictionary<string, Extender>();
        private readonly Dictionary<string, int> lanes = new Dictionary<string, int>();
    }
}
