/*
 * Pairs wavy-line start and stop events into vibrato spans, keyed by staff index and wavy-line
 * number, and draws each span as a row of vibrato sprites. Add must be called in score order so
 * that a stop finds its pending start. Render passes each span's start and end measures to
 * MeasureView.RenderMultiMeasureSpan, which calls back with a measure and the start and end points
 * to draw there. Clear drops both completed and pending spans.
 */
using System.Collections.Generic;
using Component_MusicXml;
using UnityEngine;

namespace Component_Gakufu
{
    public class VibratoRenderer
    {
        /// <summary>
        /// Spans that have started but not stopped. Any left here when Render runs are not drawn.
        /// </summary>
        private readonly Dictionary<string, Vibrato> tempVibratos = new Dictionary<string, Vibrato>();

        private readonly List<Vibrato> vibratos = new List<Vibrato>();

        public void Add(NoteheadView noteheadView, WavyLine wavyLine)
        {
            // A missing number counts as 1, so a notehead on staff 0 gets the key "0_1".
            var wavyLineNumber = wavyLine.Number ?? 1;

            var key = CalculateKey(noteheadView, wavyLineNumber);

            // Only start and stop change state; continue events are ignored.
            if (wavyLine.Type == StartStopContinue.start)
            {
                // A second start with the same key while one is pending is ignored, keeping the
                // first.
                if (!tempVibratos.ContainsKey(key))
                {
                    var vibrato = new Vibrato(wavyLine) {NoteheadViewStart = noteheadView};

                    tempVibratos[key] = vibrato;
                }
            }
            else if (wavyLine.Type == StartStopContinue.stop)
            {
                if (tempVibratos.ContainsKey(key))
                {
                    var vibrato = tempVibratos[key];
                    tempVibratos.Remove(key);

                    vibrato.NoteheadViewEnd = noteheadView;

                    vibratos.Add(vibrato);
                }
                else
                {
                    // A stop with no matching start becomes a one-note vibrato that starts and
                    // ends on this notehead.
                    var vibrato = new Vibrato(wavyLine) {NoteheadViewStart = noteheadView, NoteheadViewEnd = noteheadView};

                    vibratos.Add(vibrato);
                }
            }
        }


        public void Clear()
        {
            tempVibratos.Clear();
            vibratos.Clear();
        }

        /// <summary>
        /// Renders all of the vibratos that were previously added to the collection.
        /// </summary>
        public void Render(MusicFont musicFont)
        {
            foreach (var vibrato in vibratos)
            {
                var startX = vibrato.NoteheadViewStart.Position.x + vibrato.NoteheadViewStart.NoteView.Position.x +
                             vibrato.NoteheadViewStart.NoteView.Column.Position.x;

                var endX = vibrato.NoteheadViewEnd.Position.x + vibrato.NoteheadViewEnd.NoteView.Position.x +
                           vibrato.NoteheadViewEnd.NoteView.Column.Position.x;

                var y = Mathf.Min(vibrato.NoteheadViewStart.Position.y, vibrato.NoteheadViewEnd.Position.y);

                // If the smaller y exceeds Staff.Top − 0.1, y becomes Staff.Top − SpaceHeight;
                // otherwise it becomes y − SpaceHeight. With Top 0 and SpaceHeight 20, a notehead
                // at y 30 gives −20 and one at y −50 gives −70.
                y = y > vibrato.NoteheadViewStart.Staff.Top - 0.1f
                    ? vibrato.NoteheadViewStart.Staff.Top - musicFont.SpaceHeight
                    : y - musicFont.SpaceHeight;
                
                // A start and end at the same x get a fixed width of 18.5, so a one-note vibrato
                // still has a width.
                var width = Mathf.Approximately(startX, endX) ? 18.5f : endX - startX;
                
                MeasureView.RenderMultiMeasureSpan(vibrato.NoteheadViewStart.NoteView.MeasureView, new Vector2(startX, y), vibrato.NoteheadViewEnd.NoteView.MeasureView, new Vector2(startX + width, y), -musicFont.SpaceHeight*1.25f, -musicFont.SpaceHeight*1.5f, (m, s, e, i, c) =>
                {
                    var vibratoView = new VibratoView(musicFont, e.x - s.x) {Position = s};
                    m.VectorCanvas.Add(vibratoView);

                   
                });
            }
        }

        private string CalculateKey(NoteheadView noteheadView, int wavyLineNumber)
        {
            return noteheadView.StaffIndex + "_" + wavyLineNumber;
        }

        private class Vibrato
        {
            public NoteheadView NoteheadViewEnd;

            public NoteheadView NoteheadViewStart;

            public WavyLine WavyLine;

            public Vibrato(WavyLine wavyLine)
            {
                WavyLine = wavyLine;
            }
        }
    }
}
