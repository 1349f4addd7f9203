/*
 * Builds tremolo graphics in two ways. One constructor stacks tremolo-stroke sprites along a
 * single note's stem. The other draws parallel bars between two notes for a two-note tremolo. Both
 * add their items and then call SizeToFit so the group's bounds cover them.
 */
using Component_MusicXml;
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu
{
    /// <summary>
    /// Represents a tremolo rendered to the left/right of a note.
    /// </summary>
    public class TremoloView : VectorGroup
    {
        /// <summary>
        /// Initializes a tremolo view with an individual note.
        /// </summary>
        public TremoloView(MusicFont musicFont, NoteView noteView, Tremolo tremolo)
        {
            var sprite = musicFont.Notations.TremoloSprite;
            var direction = noteView.Direction;
            var stemEnd = noteView.StemEnd;
            var x = noteView.Column.Position.x + noteView.Position.x + stemEnd.x;
            // The first stroke sits 0.85 space from the stem end, positive when direction is 1 and
            // negative otherwise. Each later stroke adds 0.6 space the same way. With SpaceHeight
            // 20 and 3 strokes, the strokes sit at the stem end's y +17, +29 and +41.
            var y = direction == 1 ? stemEnd.y + musicFont.SpaceHeight * 0.85f : stemEnd.y - musicFont.SpaceHeight * 0.85f;

            var offset = 0f;

            for (var i = 0; i < tremolo.Value; i++)
            {
                var vsprite = new VectorSprite(sprite, new Vector2(x, y + offset));

                Items.Add(vsprite);

                offset = direction == 1 ? offset + musicFont.SpaceHeight*0.6f : offset - musicFont.SpaceHeight*0.6f;
            }

            SizeToFit();
        }

        public TremoloView(MusicFont musicFont, NoteView startNote, NoteView endNote, int count)
        {
            var padding = musicFont.SpaceHeight * 0.7f;

            var startX = startNote.Column.Position.x + startNote.Right + padding;
            var endX = endNote.Column.Position.x + endNote.Left - padding;

            // Each note's bar end is vertically centred between its first and last notehead.
            var startY = (startNote.Noteheads[0].Position.y + startNote.Noteheads[startNote.Noteheads.Count - 1].Position.y) * 0.5f;
            var endY = (endNote.Noteheads[0].Position.y + endNote.Noteheads[endNote.Noteheads.Count - 1].Position.y) * 0.5f;

            var thickness = musicFont.SpaceHeight * 0.5f;

            var start = new Vector2(startX, startY);
            var end = new Vector2(endX, endY);

            // Level bars get no sprite, while slanted bars use the anti-alias line sprite.
            var sprite = Mathf.Approximately(start.y, end.y) ? null : musicFont.AntiAliasLineSprite;

            // Centres the stack of bars, spaced 0.75 space apart, on the note centres. With count
            // 3 and SpaceHeight 20, the offsets are −15, 0 and +15.
            var offset = (count - 1) * musicFont.SpaceHeight * 0.75f * -0.5f;

            for (var i = 0; i < count; i++)
            {
                var mutliOffset = new Vector2(0, i*musicFont.SpaceHeight*0.75f + offset);

                var beam = VectorLine.Horizontal(start + mutliOffset, end + mutliOffset, thickness);
                beam.Sprite = sprite;
                Items.Add(beam);
            }

            SizeToFit();
        }
    }
}
