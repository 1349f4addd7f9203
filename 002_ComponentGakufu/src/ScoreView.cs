/*
 * Unity component that builds and lays out a whole score. Load turns each measure into a linked
 * MeasureView and places the measures either in one horizontal strip or in page-width systems. It
 * then lets each renderer draw its marks onto the placed measures. The renderers are public
 * fields: each is cleared at the start of every Load and drawn only after layout and the second
 * measure pass. Reload repeats Load with the font, data, transpose and mode of the last call.
 */
using System.Collections.Generic;
using System.Linq;
using Component_Vector;
using UnityEngine;
using MusicXml = Component_MusicXml;

namespace Component_Gakufu
{
    public class ScoreView : MonoBehaviour
    {
        private bool initialized;

        public readonly BendRenderer BendRenderer = new BendRenderer();

        public readonly BeamsRenderer BeamsRenderer = new BeamsRenderer();

        public readonly DirectionsRenderer DirectionsRenderer = new DirectionsRenderer();

        public readonly LyricsRenderer LyricsRenderer = new LyricsRenderer();

        public readonly List<MeasureView> Measures = new List<MeasureView>(20);

        public string MetronomeMark { get; set; }

        public readonly OctaveShiftsRenderer OctaveShiftsRenderer = new OctaveShiftsRenderer();

        public readonly OrnamentsRenderer OrnamentsRenderer = new OrnamentsRenderer();

        [SerializeField]
        public Material ScoreMaterial;

        public readonly SlidesRenderer SlidesRenderer = new SlidesRenderer();

        public readonly SlursRenderer SlursRenderer = new SlursRenderer();

        public Color? SecondaryColor;

        public readonly StrummingRenderer StrummingRenderer = new StrummingRenderer();

        public readonly TiesRenderer TiesRenderer = new TiesRenderer();

        public readonly TremoloRenderer TremolosRenderer = new TremoloRenderer();

        public readonly TupletsRenderer TupletsRenderer = new TupletsRenderer();

        public readonly VibratoRenderer VibratoRenderer = new VibratoRenderer();

        /// <summary>
        /// Read by Load. The default value 0 is Horizontal, so a single strip is used unless
        /// Vertical is set.
        /// </summary>
        public LayoutMode Layout { get; set; }

        /// <summary>
        /// Target row width for vertical layout, chosen from the screen size. Landscape screens get
        /// 3500 below 1750 pixels wide and 5000 otherwise; portrait screens get 2500 and 3500 by
        /// the same width test. A 1920×1080 screen gives 5000, and a 1080×1920 screen gives 2500.
        /// </summary>
        public static float PageWidth
        {
            get
            {
                int screenWidth = Screen.width;
                int screenHeight = Screen.height;
                if (screenWidth > screenHeight)
                {
                    if (screenWidth < 1750)
                    {
                        return 3500;
                    }
                    return 5000;
                }
                if (screenWidth < 1750)
                {
                    return 2500;
                }
                return 3500;
            }
        }

        public ScoreViewMode Mode { get; private set; }

        public MusicFont MusicFont { get; private set; }

        public ScoreData ScoreData { get; private set; }

        public int Transpose { get; private set; }

        /// <summary>
        /// Walks every notations block of the note and, inside each ornaments group, hands each
        /// wavy line to the vibrato renderer. Other ornaments are not handled here.
        /// </summary>
        public void CreateOrnamentIfNeeded(NoteheadView noteheadView)
        {
            foreach (MusicXml.Notations notations in noteheadView.Note.Notations)
            {
                if (notations.Values != null)
                {
                    foreach (object obj in notations.Values)
                    {
                        MusicXml.Ornaments ornaments = obj as MusicXml.Ornaments;
                        if (ornaments != null)
                        {
                            foreach (object value in ornaments.Values)
                            {
                                MusicXml.WavyLine wavyLine = value as MusicXml.WavyLine;
                                if (wavyLine != null)
                                {
                                    VibratoRenderer.Add(noteheadView, wavyLine);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the renderers that ScoreViewGuitarRender draws with and resets the metronome
        /// mark; Clear calls it.
        /// </summary>
        private void ScoreViewGuitarClear()
        {
            DirectionsRenderer.Clear();
            OctaveShiftsRenderer.Clear();
            SlidesRenderer.Clear();
            StrummingRenderer.Clear();
            VibratoRenderer.Clear();
            TremolosRenderer.Clear();
            BendRenderer.Clear();
            MetronomeMark = null;
        }

        /// <summary>
        /// Runs after the general renderers in Load, in this fixed order.
        /// </summary>
        private void ScoreViewGuitarRender(MusicFont musicFont)
        {
            DirectionsRenderer.Render(musicFont);
            OctaveShiftsRenderer.Render(musicFont);
            SlidesRenderer.Render(musicFont);
            StrummingRenderer.Render(musicFont);
            VibratoRenderer.Render(musicFont);
            TremolosRenderer.Render(musicFont);
            BendRenderer.Render(musicFont);
        }

        /// <summary>
        /// Labels staves that have tunings, all on the first measure's canvas. Tab staves get one
        /// centered letter per tuning, with entry i on staff line i + 1, 20 units left of the left
        /// margin (24 more when bracketed). Other staves get one "Tuning: " string, which is also
        /// written to the log, placed above the staff top.
        /// </summary>
        private void TuningRender()
        {
            for (int globalStaffIndex = 0; globalStaffIndex < ScoreData.Staves.Count; ++globalStaffIndex)
            {
                MusicXml.Tuning[] tunings = ScoreData.Tunings.GetTunings(globalStaffIndex);
                if (tunings != null)
                {
                    StaffData staffData = ScoreData.Staves[globalStaffIndex];
                    if (staffData.ClefSign == MusicXml.ClefSign.Tab)
                    {
                        float x = staffData.IsBracketed ? -(24F) : 0F;
                        for (int i = 0; i < tunings.Length; ++i)
                        {
                            VectorText vts = new VectorText(MusicFont.TextFont, tunings[i].TuningStep.ToString(), 0.3333333F, TextAlignment.Center, VerticalTextAlignment.Middle)
                            {
                                Position =
                                {
                                    x = Measures[0].leftMargin - 20 + x,
                                    y = staffData.LineToY(i + 1)
                                }
                            };
                            Measures[0].VectorCanvas.Add(vts);
                        }
                    }
                    else
                    {
                        string s = "Tuning: ";
                        for (int i = 0; i < tunings.Length; ++i)
                        {
                            s += tunings[i].TuningStep;
                        }
                        Debug.Log(s);
                        VectorText vt = new VectorText(MusicFont.TextFont, s, 0.3F)
                        {
                            Position =
                            {
                                x = Measures[0].leftMargin + 10,
                                y = staffData.Top - 60
                            }
                        };
                        Measures[0].VectorCanvas.Add(vt);
                    }
                }
            }
        }

        /// <summary>
        /// The arguments are read before Load's Clear nulls MusicFont and ScoreData, so the same
        /// score is rebuilt.
        /// </summary>
        public void Reload()
        {
            Load(MusicFont, ScoreData, Transpose, Mode);
        }

        public void Load(MusicFont musicFont, ScoreData scoreData, int transpose, ScoreViewMode mode = ScoreViewMode.Normal)
        {
            // Clear runs first, so a null scoreData leaves an empty view with only Transpose and
            // Mode set.
            Clear();
            Transpose = transpose;
            Mode = mode;
            if (scoreData == null)
            {
                return;
            }

            MusicFont = musicFont;
            ScoreData = scoreData;
            // Staff vertical positions are fixed before any measure view is built.
            ScoreData.Staves.CalculateVerticalLayout(musicFont.SpaceHeight);

            MeasureView lastMeasureView = null;
            foreach (MeasureData data in scoreData.Measures)
            {
                // Each view is linked to the next one through NextMeasureView, in score order.
                MeasureView measureView = MeasureView.Create(this, data);
                Measures.Add(measureView);
                if (lastMeasureView != null)
                {
                    lastMeasureView.NextMeasureView = measureView;
                }
                lastMeasureView = measureView;
            }

            // The passes run in a fixed order: tuplet adjustment and After1, lyric placement,
            // layout, then After2, and only then any renderer.
            TupletsRenderer.Adjust(musicFont);
            foreach (MeasureView measureView in Measures)
            {
                measureView.After1();
            }

            UpdateLyricPositions();

            if (Layout == LayoutMode.Horizontal)
            {
                HorizontalLayout();
            }
            else
            {
                VerticalLayout();
            }
            foreach (MeasureView measureView in Measures)
            {
                measureView.After2();
            }

            // The renderers below draw after layout; the octave-shift renderer, for one, reads its
            // positions from placed columns.
            LedgerLinesRenderer.Render(this, musicFont);

            ParenthesesRenderer.Render(this, musicFont);

            BeamsRenderer.Render(musicFont);
            TiesRenderer.Render(musicFont);
            SlursRenderer.Render(musicFont);
            TupletsRenderer.Render(musicFont);

            LyricsRenderer.Render(musicFont);

            OrnamentsRenderer.Render(musicFont);

            ScoreViewGuitarRender(musicFont);

            TuningRender();

            // Bounds are updated and each canvas is invalidated last, once every renderer has
            // added its items.
            foreach (MeasureView measureView in Measures)
            {
                measureView.UpdateBounds();
                measureView.VectorCanvas.Invalidate();
            }
        }

        /// <summary>
        /// Destroys every measure's game object and every child of this transform. Unity defers the
        /// destruction to the end of the frame, while Measures is emptied at once.
        /// </summary>
        private void Clear()
        {
            MusicFont = null;
            ScoreData = null;
            Transpose = 0;
            Mode = ScoreViewMode.Normal;
            foreach (MeasureView measureView in Measures)
            {
                Destroy(measureView.gameObject);
            }
            Measures.Clear();
            foreach (Transform tr in transform)
            {
                Destroy(tr.gameObject);
            }
            BeamsRenderer.Clear();
            TiesRenderer.Clear();
            SlursRenderer.Clear();
            TupletsRenderer.Clear();
            LyricsRenderer.Clear();
            OrnamentsRenderer.Clear();

            ScoreViewGuitarClear();
        }

        /// <summary>
        /// Places every measure side by side at y 0, with only the first as a system start. It
        /// sizes this rect to the summed widths by the tallest measure.
        /// </summary>
        private void HorizontalLayout()
        {
            float x = 0;
            float y = 0;
            float height = 0;
            if (Measures.Count > 0)
            {
                Measures[0].ConvertToSystemStart();
            }
            foreach (MeasureView measureView in Measures)
            {
                float width = measureView.Width;
                if (measureView.Height > height)
                {
                    height = measureView.Height;
                }
                measureView.RectTransform.anchoredPosition = new Vector2(x, y);
                x += width;
            }
            GetComponent<RectTransform>().sizeDelta = new Vector2(x, height);
        }

        /// <summary>
        /// Puts the lyrics of each staff on one shared row across the whole score. The first pass
        /// takes, per staff index, the largest column staff bottom plus 1.75 space heights. The
        /// second pass sets each lyric to the larger of that value and the staff's bottom plus 1.75
        /// times that border, then adds one row height per lane. With SpaceHeight 10, a column
        /// bottom of 100 and a staff bottom of 90, lane 1 lands at max(117.5, 120.625) + 17.5 =
        /// 138.125.
        /// </summary>
        private void UpdateLyricPositions()
        {
            float lyricBorder = MusicFont.SpaceHeight * 1.75F;
            Dictionary<int, float> rowBottoms = new Dictionary<int, float>();
            foreach (MeasureView measureView in Measures)
            {
                foreach (MeasureColumnView column in measureView.Columns)
                {
                    foreach (MeasureColumnStaffView staff in column.Staves)
                    {
                        float bottom;
                        float newBottom = staff.Bottom + lyricBorder;
                        if (!rowBottoms.TryGetValue(staff.StaffIndex, out bottom) || (newBottom > bottom))
                        {
                            rowBottoms[staff.StaffIndex] = newBottom;
                        }
                    }
                }
            }

            float lyricRowHeight = MusicFont.SpaceHeight * 1.75F;
            foreach (MeasureView measureView in Measures)
            {
                foreach (LyricView lyricView in measureView.LyricViews)
                {
                    int staffIndex = lyricView.NoteView.GlobalStaffIndex;
                    float rowBottom = rowBottoms[staffIndex];
                    StaffData staff = ScoreData.Staves[staffIndex];
                    float minimumBelowStaff = staff.Bottom + lyricBorder * 1.75F;
                    // A set OverrideY replaces the computed row.
                    if (lyricView.OverrideY == null)
                    {
                        lyricView.Position.y = Mathf.Max(rowBottom, minimumBelowStaff);
                        lyricView.Position.y += (lyricRowHeight * lyricView.LaneIndex);
                    }
                    else
                    {
                        lyricView.Position.y = lyricView.OverrideY.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Breaks the measures into systems, stacks the systems, then stretches each system to the
        /// page width.
        /// </summary>
        private void VerticalLayout()
        {
            float maxWidth = PageWidth;
            List<List<MeasureView>> systemRows = new List<List<MeasureView>>();
            List<MeasureView> rowList = new List<MeasureView>();
            float rowCurrentWidth = 0;
            float x = 0;
            if (Measures.Count > 0)
            {
                Measures[0].ConvertToSystemStart();
            }
            foreach (MeasureView measureView in Measures)
            {
                // A measure opens a new system when it would push the row more than 200 past the
                // page width. The break test uses the width before ConvertToSystemStart, while x
                // then advances by the width after it. If the very first measure is too wide, an
                // empty row is stored first; the justify loop below skips it.
                if (rowCurrentWidth + measureView.Width > maxWidth + 200)
                {
                    systemRows.Add(rowList);
                    rowList = new List<MeasureView>();
                    rowCurrentWidth = 0;
                    x = 0;
                    measureView.ConvertToSystemStart();
                }
                rowList.Add(measureView);
                measureView.RectTransform.anchoredPosition = new Vector2(x, 0);
                x += measureView.Width;
                rowCurrentWidth += measureView.Width;
            }
            systemRows.Add(rowList);

            for (int i = 0; i < systemRows.Count; ++i)
            {
                foreach (MeasureView measureView in systemRows[i])
                {
                    measureView.System = i;
                }
            }

            float currentY = 0;

            float[] rowHeights = new float[systemRows.Count];
            float[] rowTops = new float[systemRows.Count];
            float[] rowBottoms = new float[systemRows.Count];

            for (int i = 0; i < systemRows.Count; ++i)
            {
                float rowHeight = 0;
                // Top and bottom start at 0, so only negative tops and positive bottoms change
                // them.
                float top = 0;
                float bottom = 0;

                foreach (MeasureView measureView in systemRows[i])
                {
                    float height = measureView.Height;
                    if (height > rowHeight)
                    {
                        rowHeight = height;
                    }

                    float measureTop = measureView.Top;
                    if (measureTop < top)
                    {
                        top = measureTop;
                    }

                    float measureBottom = measureView.Bottom;
                    if (measureBottom > bottom)
                    {
                        bottom = measureBottom;
                    }
                }

                rowHeights[i] = rowHeight;
                rowTops[i] = top;
                rowBottoms[i] = bottom;
            }

            // The first system is offset by its overhang (-rowTops[0]). Each later system is
            // offset by the larger of the previous system's height and bottom, plus its own
            // overhang and a 216-unit gap. Two systems with height 400, bottom 380 and top -50
            // land at -50 and -716, and the total height comes to 1116.
            currentY -= Mathf.Max(0, -rowTops[0]);

            for (int i = 0; i < systemRows.Count; ++i)
            {
                if (i > 0)
                {
                    currentY -= (Mathf.Max(rowHeights[i - 1], rowBottoms[i - 1]) + Mathf.Max(0, -rowTops[i]) + 216);
                }
                foreach (MeasureView measureView in systemRows[i])
                {
                    measureView.RectTransform.anchoredPosition += new Vector2(0, currentY);
                }
            }

            currentY -= Mathf.Max(rowHeights[rowHeights.Length - 1], rowBottoms[rowBottoms.Length - 1]);

            foreach (List<MeasureView> measureViews in systemRows)
            {
                if (measureViews.Count == 0)
                {
                    continue;
                }
                if (measureViews.Count == 1)
                {
                    // A lone measure grows by the page width minus its own width.
                    measureViews[0].Grow(maxWidth - measureViews[0].Width);
                }
                else
                {
                    float length = 0;
                    foreach (MeasureView measureView in measureViews)
                    {
                        length += measureView.Width;
                    }
                    // The leftover is split evenly. It can be negative when the row runs past the
                    // page, which the 200 margin permits. Three measures totalling 3200 on a 3500
                    // page each grow by 100.
                    float add = PageWidth - length;
                    float part = 1.0F / measureViews.Count;
                    foreach (MeasureView measureView in measureViews)
                    {
                        measureView.Grow(add * part);
                    }
                    // x positions are rebuilt from the grown widths: each measure after the first
                    // moves to the right edge of the one before it and keeps its y.
                    for (int i = 1; i < measureViews.Count; ++i)
                    {
                        MeasureView p = measureViews[i - 1];
                        RectTransform rt = measureViews[i].RectTransform;
                        rt.anchoredPosition = new Vector2(p.RectTransform.anchoredPosition.x + p.Width, rt.anchoredPosition.y);
                    }
                }
            }

            // The height is the total stacked extent, because currentY ends negative.
            GetComponent<RectTransform>().sizeDelta = new Vector2(PageWidth, -currentY);
        }

        public enum LayoutMode
        {
            Horizontal = 0,
            Vertical = 1
        }
    }
}
