/*
 * Sorts each note's first tremolo ornament into one of three kinds: a single-note tremolo, a
 * two-note tremolo between whole or breve notes, or a beamed tremolo handed to the score's
 * BeamsRenderer. The first two kinds are later drawn as TremoloView objects. Add must be called
 * per note in score order, because a two-note tremolo's start waits in latestDoubleTremolo until
 * the next stop arrives. Render runs after all notes are added, and Clear resets both lists and
 * the pending start.
 */
using System;
using System.Collections.Generic;
using Component_MusicXml;
using UnityEngine;

namespace Component_Gakufu
{
    public class TremoloRenderer
    {
        private readonly List<DoubleTremolo> doubleTremolos = new List<DoubleTremolo>();
        
        private readonly List<SingleTremolo> singleTremolos = new List<SingleTremolo>();

        /// <summary>
        /// The pending start of a two-note tremolo, waiting for its stop.
        /// </summary>
        private DoubleTremolo latestDoubleTremolo;

        /// <summary>
        /// tremoloCount reports the note's stroke count, and stays 0 when the note has no tremolo.
        /// For beamed tremolos the count is raised by the note's flag count.
        /// </summary>
        public void Add(NoteView noteView, out int tremoloCount)
        {
            tremoloCount = 0;

            foreach (var notation in noteView.Note.Notations)
            {
                if (notation.Values == null)
                {
                    continue;
                }

                foreach (var ornaments in notation.Values)
                {
                    var o = ornaments as Ornaments;

                    if (o == null)
                    {
                        continue;
                    }

                    foreach (var ornament in o.Values)
                    {
                        var tremolo = ornament as Tremolo;

                        if (tremolo == null)
                        {
                            continue;
                        }

                        // Only the first Tremolo found is handled, because every branch below ends
                        // in a return.
                        tremoloCount = tremolo.Value;

                        if (tremolo.Type == StartStopSingle.single)
                        {
                            singleTremolos.Add(new SingleTremolo(noteView, tremolo));
                            return;
                        }

                        if (tremolo.Type == StartStopSingle.start || tremolo.Type == StartStopSingle.stop)
                        {
                            if (noteView.NoteType == NoteTypeValue.whole_ || noteView.NoteType == NoteTypeValue.breve)
                            {
                                if (tremolo.Type == StartStopSingle.start)
                                {
                                    // A new start replaces any pending start that never received
                                    // its stop.
                                    latestDoubleTremolo = new DoubleTremolo {Start = noteView, Number = tremoloCount};
                                        
                                    return;
                                }

                                // A stop with no pending start is dropped.
                                if (tremolo.Type == StartStopSingle.stop && latestDoubleTremolo != null)
                                {
                                    latestDoubleTremolo.End = noteView;
                                    doubleTremolos.Add(latestDoubleTremolo);
                                    latestDoubleTremolo = null;
                                    
                                    return;
                                }
                            }
                            else
                            {
                                // Shorter notes draw the tremolo as beams, with start mapped to
                                // begin and stop to end.
                                var tremoloType = tremolo.Type == StartStopSingle.start ? BeamValue.begin : BeamValue.end;

                                var flagCount = noteView.NoteType.GetFlagCount();
                                
                                noteView.MeasureView.ScoreView.BeamsRenderer.AddBeamTremolo(noteView, tremoloType, flagCount,
                                    tremoloCount);

                                // The reported count includes the note's own flags. For example, 3
                                // strokes with a flag count of 1 gives 4.
                                tremoloCount = tremoloCount + flagCount;
                            }
                        }

                        return;
                    }
                }
            }
        }

        public void Clear()
        {
            singleTremolos.Clear();
            doubleTremolos.Clear();
            latestDoubleTremolo = null;
        }

        /// <summary>
        /// Renders all of the tremolos that were previously added to the collection.
        /// </summary>
        public void Render(MusicFont musicFont)
        {
            foreach (var s in singleTremolos)
            {
                var tremolo = new TremoloView(musicFont, s.NoteView, s.Tremolo);
                var measure = s.NoteView.MeasureView;

                measure.VectorCanvas.Add(tremolo);
            }

            // A two-note tremolo is drawn only on the canvas of the start note's measure.
            foreach (var dt in doubleTremolos)
            {
                var tremolo = new TremoloView(musicFont, dt.Start, dt.End, dt.Number);
                var measure = dt.Start.MeasureView;

                measure.VectorCanvas.Add(tremolo);
            }
        }

        /// <summary>
        /// Holds the start and end notes of a two-note tremolo and its stroke count.
        /// </summary>
        private class DoubleTremolo
        {
            public NoteView End;

            public int Number;

            public NoteView Start;
        }

        private class SingleTremolo
        {
            public readonly NoteView NoteView;

            public readonly Tremolo Tremolo;

            /// <summary>
            /// Initializes a tremolo.
            /// </summary>
            public SingleTremolo(NoteView noteView, Tremolo tremolo)
            {
                NoteView = noteView;
                Tremolo = tremolo;
            }
        }
    }
}
