/*
 * Collects noteheads that start a slide or glissando. At render time it pairs each one with an
 * ending notehead and draws a straight or wavy line into the measures' vector canvases.
 * AddIfNeeded is called once per notehead during layout, and Render runs afterwards, once note
 * views and columns have their positions. The ending notehead is chosen by rank: the start's
 * position among slide-bearing noteheads on its staff selects the same position among those of the
 * next staff, or of the next measure's first column when there is no next staff. Clear resets the
 * collected state between renders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Component_MusicXml;
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu
{
    /// <summary>
    /// Handles the rendering of slides, which are slanted lines which connect two notes.
    /// </summary>
    public class SlidesRenderer
    {
        /// <summary>
        /// Slide starts queued by AddIfNeeded. Render later fills in each entry's EndingNote.
        /// </summary>
        private readonly List<SlidesData> slidesList = new List<SlidesData>();

        private readonly List<SlidesData> tempGlissando = new List<SlidesData>();

        /// <summary>
        /// If slide/glissando information exists, pushes it to a list of information to be rendered later.
        /// </summary>
        public void AddIfNeeded(NoteheadView noteheadView)
        {
            var note = noteheadView.Note;

            if (note.Notations == null)
            {
                return;
            }

            foreach (var notations in note.Notations)
            {
                if (notations.Values == null)
                {
                    return;
                }

                foreach (var value in notations.Values)
                {
                    var slide = value as Slide;

                    // A notehead carrying both a slide start and a glissando start is queued
                    // twice, once as straight and once as wavy.
                    if (slide != null && slide.Type == StartStop.start)
                    {
                        Add(noteheadView, false);
                    }

                    var glissando = value as Glissando;

                    if (glissando != null && glissando.Type == StartStop.start)
                    {
                        Add(noteheadView, true);
                    }
                }
            }
        }

        public void Clear()
        {
            slidesList.Clear();
            tempGlissando.Clear();
        }

        /// <summary>
        /// Renders any slides onto the VectorCanvas.
        /// </summary>
        public void Render(MusicFont musicFont)
        {
            foreach (var data in slidesList)
            {
                var startNote = data.StartingNote;

                var slides = CalculateSlides(startNote.NoteView.StaffView.Notes, startNote.StaffIndex);
                
                // Gives the start's rank among slide-bearing noteheads on its own staff. It is -1
                // when the start is not in that list, and such an entry is skipped.
                var index = slides.FindIndex(n => n == startNote);

                // With no next staff, the end is looked for only in the next measure's first
                // column. Without a next measure, EndingNote stays null and nothing is drawn.
                if (startNote.NoteView.StaffView.NextStaff == null)
                {
                    if (startNote.NoteView.Column.MeasureView.NextMeasureView != null)
                    {
                        var potentialEndSlides = CalculateSlides(startNote.NoteView.Column.MeasureView.NextMeasureView.Columns[0].Notes, startNote.StaffIndex);

                        if (potentialEndSlides.Count == 0)
                        {
                            continue;
                        }

                        if (index < 0)
                        {
                            continue;
                        }

                        // If the target list is shorter than the start's rank, the first notehead
                        // is used. For example, rank 2 against a list of 2 picks index 0.
                        data.EndingNote = index > potentialEndSlides.Count - 1 ? potentialEndSlides[0] : potentialEndSlides[index];
                    }
                }
                else
                {
                    // Otherwise the end is looked for among the next staff's notes, using the same
                    // rank rule.
                    var potentialEndSlides = CalculateSlides(startNote.NoteView.StaffView.NextStaff.Notes, startNote.StaffIndex);

                    if (potentialEndSlides.Count == 0)
                    {
                        continue;
                    }

                    if (index < 0)
                    {
                        continue;
                    }

                    data.EndingNote = index > potentialEndSlides.Count - 1 ? potentialEndSlides[0] : potentialEndSlides[index];
                }


                if (data.EndingNote != null)
                {
                    // The line starts 10 units right of the start note and ends 10 units left of
                    // the end note. Each x is measured in its own measure's coordinates.
                    var begin = new Vector2(
                        startNote.NoteView.Column.Position.x + startNote.NoteView.Right + 10,
                        startNote.Position.y);

                    var end = new Vector2(
                        data.EndingNote.NoteView.Column.Position.x + data.EndingNote.NoteView.Left - 10,
                        data.EndingNote.Position.y);

                    // Equal heights get a half-space tilt. Begin moves by +half a space and end by
                    // −half a space when the end's note number is equal or higher, and the reverse
                    // otherwise. With SpaceHeight 20 that is +10 and −10.
                    if (Mathf.Approximately(begin.y, end.y))
                    {
                        if (startNote.Note.Pitch.ToNoteNumber() <= data.EndingNote.Note.Pitch.ToNoteNumber())
                        {
                            begin.y += musicFont.SpaceHeight * 0.5f;
                            end.y -= musicFont.SpaceHeight * 0.5f;
                        }
                        else
                        {
                            begin.y -= musicFont.SpaceHeight * 0.5f;
                            end.y += musicFont.SpaceHeight * 0.5f;
                        }
                    }

                    var startingDirectionMultiplier = startNote.NoteView.Direction >= 0 ? 1 : -1;
                    var endingDirectionMultiplier = data.EndingNote.NoteView.Direction >= 0 ? 1 : -1;
                    
                    // An endpoint whose y is an exact multiple of SpaceHeight moves a quarter
                    // space against its note's direction sign. With SpaceHeight 20 and Direction
                    // 1, it moves by −5.
                    if (Mathf.Approximately(begin.y % musicFont.SpaceHeight, 0f))
                    {
                        begin.y += musicFont.SpaceHeight * -0.25f * startingDirectionMultiplier;
                    }

                    if (Mathf.Approximately(end.y % musicFont.SpaceHeight, 0f))
                    {
                        end.y += musicFont.SpaceHeight * -0.25f * endingDirectionMultiplier;
                    }

                    // This sign records whether the line ends at a lower or equal y than it
                    // begins. It only nudges the second segment when the line is split.
                    var extrude = begin.y >= end.y ? 1 : -1;
                    
                    var beginningMeasure = startNote.NoteView.Column.MeasureView;
                    var endingMeasure = data.EndingNote.NoteView.Column.MeasureView;

                    var multiMeasureSpan = false;

                    // x values are per measure, so an end in another measure is either clipped at
                    // the start measure's edge or shifted by the start measure's width into the
                    // start measure's frame.
                    if (beginningMeasure != endingMeasure)
                    {
                        if (beginningMeasure.System != endingMeasure.System)
                        {
                            // Stop it early when it spans to a new System (a new line of music).
                            end.x = beginningMeasure.Width - musicFont.SpaceHeight * 0.25f;
                            multiMeasureSpan = true;
                        }
                        else
                        {
                            // Go to the ending measure.
                            end.x += startNote.NoteView.Column.MeasureView.Width;
                        }                        
                    }
                    
                    // The first segment always goes on the starting measure's canvas. A glissando
                    // is drawn as a wavy GlissandoView and a slide as a straight SlideView.
                    startNote.NoteView.Column.MeasureView.VectorCanvas.Add(data.IsWavy ? (VectorItem) GlissandoView.Create(musicFont, begin, end) : SlideView.Create(musicFont, begin, end));

                    if (multiMeasureSpan)
                    {
                        // On the new system, a one-space stub ends a quarter space left of the end
                        // notehead. It starts at the end's height, moved an eighth of a space in
                        // the extrude direction. With SpaceHeight 20 the stub spans 20 units and
                        // is shifted by 2.5.
                        var newBegin = begin;
                        var newEnd = end;

                        newBegin.y = newEnd.y;

                        newEnd.x = data.EndingNote.NoteView.Left + data.EndingNote.NoteView.Column.Position.x - musicFont.SpaceHeight * 0.25f;
                        newBegin.x = newEnd.x - musicFont.SpaceHeight * 1f;
                        newBegin.y += extrude * musicFont.SpaceHeight * 0.125f;

                        data.EndingNote.NoteView.Column.MeasureView.VectorCanvas.Add(data.IsWavy ? (VectorItem) GlissandoView.Create(musicFont, newBegin, newEnd) : SlideView.Create(musicFont, newBegin, newEnd));
                    }
                }
            }
        }

        private void Add(NoteheadView noteheadView, bool isWavy)
        {
            var slidesData = new SlidesData(noteheadView, isWavy);
            slidesList.Add(slidesData);
        }

        /// <summary>
        /// Gives every notehead of the list's notes on the staff that has any slide or glissando,
        /// start or stop; an empty list comes back when there is none.
        /// </summary>
        private List<NoteheadView> CalculateSlides(List<NoteView> notes, int staffIndex)
        {
            var list = new List<NoteheadView>();

            foreach (var noteView in notes)
            {
                // Notes on other staves are skipped, so ranks are counted per staff.
                if (noteView.StaffView.StaffIndex != staffIndex)
                {
                    continue;
                }

                foreach (var notehead in noteView.Noteheads)
                {
                    if (notehead.Note.Notations == null)
                    {
                        continue;
                    }

                    foreach (var notations in notehead.Note.Notations)
                    {
                        if (notations.Values == null)
                        {
                            continue;
                        }

                        // A notehead is added once for each notations element that holds a slide
                        // or glissando, so it can appear more than once and change the ranks.
                        if (notations.Values.OfType<Slide>().Any() || notations.Values.OfType<Glissando>().Any())
                        {
                            list.Add(notehead);
                        }
                    }
                }
            }

            return list;
        }

        // A slide that is partially created.
        private class SlidesData
        {
            /// <summary>
            /// Set by Render, and left null when no ending notehead is found.
            /// </summary>
            public NoteheadView EndingNote;

            public bool IsWavy;

            public NoteheadView StartingNote;

            /// <summary>
            /// Initializes the slides with a starting position.
            /// </summary>
            public SlidesData(NoteheadView noteheadView, bool isWavy)
            {
                IsWavy = isWavy;
                StartingNote = noteheadView;
            }
        }
    }
}
