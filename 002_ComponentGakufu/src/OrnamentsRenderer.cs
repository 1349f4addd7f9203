/*
 * Collects mordents and horizontal turns from notes' notations, then draws each as an OrnamentView
 * above its note's staff. AddIfNeeded records each ornament with its NoteView while notes are
 * processed; Render, called later, creates and places the views, and Clear empties the list for
 * the next pass. Other ornament kinds are skipped.
 */
using System.Collections.Generic;
using UnityEngine;
using Component_Vector;
using Component_MusicXml;

namespace Component_Gakufu
{
    public class OrnamentsRenderer
    {
        /// <summary>
        /// Pairs the note with its ornament object, either a Mordent or a HorizontalTurn.
        /// </summary>
        private class OrnamentInfo
        {
            public NoteView Note;
            public object Object;
        }

        public void AddIfNeeded(Note note, NoteView noteView)
        {
            // Notes without notations, notations without values and empty ornament groups add
            // nothing.
            if (note.Notations == null || note.Notations.Length == 0)
                return;

            foreach (Notations notations in note.Notations)
            {
                if (notations.Values == null || notations.Values.Length == 0)
                    continue;

                foreach (var val in notations.Values)
                {
                    Ornaments ornaments = val as Ornaments;
                    if (ornaments != null && ornaments.Values != null && ornaments.Values.Length > 0)
                    {
                        foreach (object ornamentObject in ornaments.Values)
                        {
                            Mordent mordent = ornamentObject as Mordent;
                            if (mordent != null)
                            {
                                this.ornaments.Add(new OrnamentInfo()
                                {
                                    Note = noteView,
                                    Object = mordent
                                });
                            }

                            HorizontalTurn horizontalTurn = ornamentObject as HorizontalTurn;
                            if (horizontalTurn != null)
                            {
                                this.ornaments.Add(new OrnamentInfo()
                                {
                                    Note = noteView,
                                    Object = horizontalTurn
                                });
                            }
                        }
                    }
                }
            }
        }

        public void Clear()
        {
            ornaments.Clear();
        }

        public void Render(MusicFont musicFont)
        {
            foreach (OrnamentInfo ornamentInfo in ornaments)
            {
                OrnamentView ornamentView = null;
                // Both ornament types are read through EmptyPlacement to reach their default-y.
                EmptyPlacement emptyPlacement = null;

                Mordent mordent = ornamentInfo.Object as Mordent;
                if (mordent != null)
                {
                    ornamentView = new OrnamentView(musicFont, mordent);
                    emptyPlacement = mordent;
                }

                HorizontalTurn horizontalTurn = ornamentInfo.Object as HorizontalTurn;
                if (horizontalTurn != null)
                {
                    ornamentView = new OrnamentView(musicFont, horizontalTurn);
                    emptyPlacement = horizontalTurn;
                }

                // Objects of any other type leave ornamentView null and draw nothing.
                if (ornamentView != null)
                {
                    NoteView noteView = ornamentInfo.Note;
                    MeasureView measureView = noteView.MeasureView;

                    // x is 18.5 units into the note in measure coordinates; y defaults to 1.5
                    // spaces above the staff top.
                    ornamentView.Position.x = noteView.Column.Position.x + noteView.Position.x + 18.5f;
                    ornamentView.Position.y = noteView.Staff.Top - musicFont.SpaceHeight * 1.5f;
                    if (emptyPlacement.Position.DefaultY.HasValue)
                    {
                        // default-y is in tenths of a space from the staff top: DefaultY 20 with
                        // SpaceHeight 20 gives Top - 40, two spaces up.
                        ornamentView.Position.y = noteView.Staff.Top - emptyPlacement.Position.DefaultY.Value / 10f * musicFont.SpaceHeight;
                    }
                    measureView.VectorCanvas.Add(ornamentView);
                }
            }
        }

        private readonly List<OrnamentInfo> ornaments = new List<OrnamentInfo>();
    }
}
