using System.Collections.Generic;
using Component_MusicXml;
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu
{
    /// <summary>
    ///     Supports the renderering of Arpeggios.  Use this class for the following flow:
    ///     renderer.Add(note, arpeggiate)
    ///     renderer.Render(musicFont)
    /// </summary>
    public class ArpeggiateRenderer
    {
        /// <summary>
        /// Pairs an arpeggiate notation with the notehead it was attached to, keeping its note view
        /// for column and staff lookups.
        /// </summary>
        private class ArpeggiateData
        {
            public Arpeggiate Arpeggiate;
            public NoteheadView NoteheadView;
            public NoteView NoteView;

            public ArpeggiateData(Arpeggiate arpeggiate, NoteheadView noteheadView)
            {
                Arpeggiate = arpeggiate;
                NoteheadView = noteheadView;
                NoteView = noteheadView.NoteView;
            }
        }

        /// <summary>
        /// Groups notes by part and column tick so one arpeggio line is drawn per chord; every list
        /// here holds at least one entry.
        /// </summary>
        private readonly Dictionary<string, List<ArpeggiateData>> DoubleDictionary =
            new Dictionary<string, List<ArpeggiateData>>();

        public void Add(NoteheadView noteheadView, Arpeggiate arpeggiate)
        {
            var note = noteheadView.NoteView;
            var data = new ArpeggiateData(arpeggiate, noteheadView);
            // Two chords in different parts at the same tick get different keys, so each gets its
            // own arpeggio.
            var key = CreateKey(noteheadView.Staff.Part, note.Column.Tick);
            if (DoubleDictionary.ContainsKey(key))
                DoubleDictionary[key].Add(data);
            else
            {
                var list = new List<ArpeggiateData>();
                list.Add(data);
                DoubleDictionary.Add(key, list);
            }
        }

        public void Clear()
        {
            DoubleDictionary.Clear();
        }

        public void Render(MusicFont musicFont)
        {
            // Each entry is one chord; its first item decides the direction and which staff
            // receives the view.
            foreach (var entry in DoubleDictionary)
            {
                // find the top note and the bottom note in this column so we know our range:
                var top = entry.Value[0].NoteheadView.Position.y;
                // Screen y grows downward here, so the smallest y is the top note and the largest
                // is the bottom.
                var bottom = entry.Value[0].NoteheadView.Position.y;
                foreach (var v in entry.Value)
                {
                    var y = v.NoteheadView.Position.y;
                    top = y < top ? y : top;
                    bottom = y > bottom ? y : bottom;
                }

                //then create the arpeggio:
                var margin = musicFont.SpaceHeight * 0.25f;
                // Only the sprite width is needed, to shift the arpeggio fully clear of the
                // noteheads.
                var spriteSize = SpriteHelper.GetSize(musicFont.Notations.ArpeggiatoSprite).x;

                // Only the first arpeggiate's direction is used, even if later notes in the chord
                // carry a different one.
                var arpeggiateDirection = entry.Value[0].Arpeggiate.UpDown;
                var arpeggioView = new ArpeggioView(musicFont, top, bottom, arpeggiateDirection);

                // we want to position the arpeggio view to the left of the topmost(/bottommost) note on the arpeggio
                // but we need that positioning to be defined relative to the measure (not the column)

                // we need the column to know how wide it's own contents are (particularly the left width)
                entry.Value[0].NoteView.Column.SizeToFit();

                // The first and last added notes are used, which are not always the top and bottom
                // by position.
                var topNoteLeftWidth = entry.Value[0].NoteView.LeftWidth;
                var botNoteLeftWidth = entry.Value[entry.Value.Count - 1].NoteView.LeftWidth;
                var moveLeftBy = Mathf.Max(topNoteLeftWidth, botNoteLeftWidth);

                // Worked example: left widths 4 and 6, margin 2, sprite 8 gives x = -16, left of
                // the widest note.
                arpeggioView.Position.x = -moveLeftBy - margin - spriteSize;
                entry.Value[0].NoteView.StaffView.Items.Add(arpeggioView);

                // we'll need to refit the column again becuase we've grown it by adding these things
                entry.Value[0].NoteView.Column.SizeToFit();
            }
        }

        /// <summary>
        /// Example: part 1 at tick 480 gives the key "1_480".
        /// </summary>
        private string CreateKey(int part, int columnIndex)
        {
            return part + "_" + columnIndex;
        }
    }

    /// <summary>
    /// A vertical run of arpeggio sprites from upperY to downY, with an arrow head at the top or
    /// bottom when a direction is given.
    /// </summary>
    public class ArpeggioView : VectorGroup
    {
        public ArpeggioView(MusicFont musicFont, float upperY, float downY, UpDown? arpeggiateDirection)
        {
            var normalSprite = musicFont.Notations.ArpeggiatoSprite;
            var upSprite = musicFont.Notations.ArpeggiatoUpSprite;
            var downSprite = musicFont.Notations.ArpeggiatoDownSprite;
            var fullSpriteHeight = SpriteHelper.GetSize(normalSprite).y;
            // Segments overlap by 15% of the sprite height so the wavy line shows no gaps.
            var spaceHeight = fullSpriteHeight * 0.85f;

            var pos = new Vector2(0, upperY + fullSpriteHeight / 2.0f);
            var arrowSprite = arpeggiateDirection == UpDown.Up
                ? new VectorSprite(upSprite, pos)
                : new VectorSprite(normalSprite, pos);
            Items.Add(arrowSprite);

            // For a downward arpeggio the line stops one segment early to leave room for the down
            // arrow head.
            var lineEndOffset = arpeggiateDirection == UpDown.Down ? downY - spaceHeight : downY;
            DrawMiddle(upperY, lineEndOffset, spaceHeight, normalSprite, out float _);

            if (arpeggiateDirection == UpDown.Down)
            {
                // draw the downsprite at the bottom
                var downPos = new Vector2(0, downY + fullSpriteHeight);
                var downSpriteGlommm = new VectorSprite(downSprite, downPos);
                Items.Add(downSpriteGlommm);
            }

            SizeToFit();
        }

        private void DrawMiddle(float startY, float endY, float spaceIncrease, Sprite drawnSprite, out float i)
        {
            i = startY + spaceIncrease;
            // Stops once i passes half a step beyond endY, so a short chord still gets the last
            // segment that reaches its bottom.
            while (i < endY + spaceIncrease * 0.5f)
            {
                var pos = new Vector2(0, i + SpriteHelper.GetSize(drawnSprite).y / 2.0f);
                var spriteGlommm = new VectorSprite(drawnSprite, pos);
                Items.Add(spriteGlommm);

                i += spaceIncrease;
            }
        }
    }
}
