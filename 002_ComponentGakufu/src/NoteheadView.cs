/*
 * Represents one notehead inside a NoteView. The first public constructor builds a tab fret circle
 * with a number, and the second builds a notehead sprite from the music font. Both chain to a
 * private constructor that stores the owner, note, staff index and scale. They then add their
 * item, resize, and set ParenthesesRequest on the owning NoteView when the notehead asks for
 * parentheses. Vertical placement goes through Line and Staff.LineToY, either via ChangeLine or
 * via the guitar string for tab. AddNoteheadText overlays pitch text on regular heads only.
 */
using Component_MusicXml;
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu {
    public class NoteheadView : VectorGroup {
        /// <summary>
        /// Opaque white, used for fret numbers and for text on filled heads.
        /// </summary>
        static readonly Color32 WhiteColor = new Color32(
            255,
            255,
            255,
            255);
        public readonly Note Note;
        public readonly float NoteheadStemDownOffsetY;
        public readonly float NoteheadStemOffsetX;
        public readonly float NoteheadStemUpOffsetY;
        public readonly NoteView NoteView;
        public readonly int StaffIndex;
        public int GuitarFret;
        public int GuitarString;
        public bool InvalidNote;
        public bool IsCluster;

        public bool IsGhostNote;

        /// <summary>
        /// Only the private constructor sets this; tab noteheads always use 1.
        /// </summary>
        readonly float scale;
        VectorSprite circleSprite;
        VectorText numberText;

        public NoteheadView(
            MusicFont musicFont,
            NoteView noteView,
            Note note,
            int staffIndex,
            int guitarString,
            int guitarFret,
            Notehead notehead)
            : this(noteView, note, staffIndex, 1f) {
            // A 60 × 60 circle centred on its position, later shifted right by 18.5 to match the
            // fret number.
            circleSprite = new VectorSprite(
                musicFont.CircleSprite,
                Vector2.zero,
                new Vector2(60f, 60f),
                new Vector2(0.5f, 0.5f));

            // Ghost notes show "X" instead of a fret number in CreateNumberText.
            if (notehead != null && note.Notehead.Value == NoteheadValue.DiamondDotted) {
                IsGhostNote = true;
                GuitarFret = -int.MaxValue;
            }

            // The same 18.5 shift is applied to the number text, and tab up-stems in StemView use
            // x 18.5, so these stay aligned.
            circleSprite.Position.x += 18.5f;
            GuitarString = guitarString;
            GuitarFret = guitarFret;
            Items.Add(circleSprite);
            // CreateNumberText reads GuitarFret and IsGhostNote, so it must follow the assignments
            // above.
            CreateNumberText();
            SizeToFit();
            RequestParenthesesIfNeeded(notehead);
        }

        public NoteheadView(
            MusicFont musicFont,
            NoteView noteView,
            Note note,
            int staffIndex,
            NoteTypeValue noteType,
            bool isRest,
            Notehead notehead,
            float scale = 1f)
            : this(noteView, note, staffIndex, scale) {
            // The out arguments fill the readonly stem offsets, which is allowed only inside a
            // constructor; StemView later reads them.
            var sprite = new VectorSprite(
                musicFont.GetNoteheadSprite(
                    noteType,
                    isRest,
                    notehead?.Value,
                    notehead?.Filled,
                    out NoteheadStemUpOffsetY,
                    out NoteheadStemDownOffsetY,
                    out NoteheadStemOffsetX),
                Vector2.zero,
                this.scale);

            Items.Add(sprite);

            SizeToFit();

            RequestParenthesesIfNeeded(notehead);
        }

        /// <summary>
        /// Stem offsets start at zero, and tab heads keep them at zero.
        /// </summary>
        NoteheadView(NoteView noteView, Note note, int staffIndex, float scale) {
            NoteView = noteView;
            Note = note;
            StaffIndex = staffIndex;
            NoteheadStemUpOffsetY = 0f;
            NoteheadStemDownOffsetY = 0f;
            NoteheadStemOffsetX = 0f;
            this.scale = scale;
        }

        public float Line { get; set; }

        /// <summary>
        /// Resolves through NoteView.MeasureView, so it needs both set before use.
        /// </summary>
        public StaffData Staff {
            get { return NoteView.MeasureView.Staves[StaffIndex]; }
        }

        public Pitch TransposedPitch { get; set; }

        public void AddNoteheadText(MusicFont musicFont, string pitchText) {
            // Do not print text on very small noteheads
            if (scale < 0.95f) {
                return;
            }

            if (Items.Count == 0) {
                return;
            }

            // The head sprite is the first item; for tab heads that is the circle, which fails the
            // check below and returns.
            var sprite = Items[0] as VectorSprite;

            if (sprite == null) {
                return;
            }

            // Ignore non-regular noteheads
            if (sprite.Sprite != musicFont.Noteheads.BlackSprite &&
                sprite.Sprite != musicFont.Noteheads.HalfSprite &&
                sprite.Sprite != musicFont.Noteheads.WholeSprite) {
                return;
            }

            float spriteHalfWidth = sprite.Size.x * 0.5f;

            // Make whole notes and half notes readable
            if (sprite.Sprite == musicFont.Noteheads.WholeSprite) {
                var newSprite = new VectorSprite(musicFont.Noteheads.EmptyWholeSprite) {Color = musicFont.PaperColor};
                Items.Add(newSprite);
                Items.Add(new VectorSprite(musicFont.Noteheads.EmptyWholeBorderSprite));
                SizeToFit();
                spriteHalfWidth = newSprite.Size.x * 0.5f;
            }
            else if (sprite.Sprite == musicFont.Noteheads.HalfSprite) {
                var newSprite = new VectorSprite(musicFont.Noteheads.EmptyHalfSprite) {Color = musicFont.PaperColor};
                Items.Add(newSprite);
                Items.Add(new VectorSprite(musicFont.Noteheads.EmptyHalfBorderSprite));
                SizeToFit();
                spriteHalfWidth = newSprite.Size.x * 0.5f;
            }

            float textScale = 0.25f;

            // Single-character names are drawn slightly larger, at 0.3 instead of 0.25.
            if (pitchText.Length == 1) {
                textScale = 0.3f;
            }

            var text = new VectorText(
                musicFont.EducationalFont,
                pitchText,
                textScale,
                TextAlignment.Center,
                VerticalTextAlignment.Top);
            float fix = 0f;

            // Half and breve heads keep the default text colour and move down by 1; whole heads
            // keep the default text colour; every other head, or no type at all, gets white text.
            if (Note.Type != null) {
                if (Note.Type.Value == NoteTypeValue.Half || Note.Type.Value == NoteTypeValue.Breve) {
                    fix = 1f;
                }
                else if (Note.Type.Value != NoteTypeValue.Whole) {
                    text.Color = WhiteColor;
                }
            }
            else {
                text.Color = WhiteColor;
            }

            text.Position.x += spriteHalfWidth;
            // For example, a head 20 high with textScale 0.3 moves the text down by 20 × 0.265 =
            // 5.3, plus 1 for half and breve heads.
            text.Position.y += sprite.Size.y * (textScale - 0.035f) + fix;
            Items.Add(text);
        }

        /// <summary>
        /// Applies to every item, including overlays and text; null is passed through as-is.
        /// </summary>
        public void ChangeColor(Color32? color) {
            foreach (var item in Items) {
                item.Color = color;
            }
        }

        public void ChangeLine(float line) {
            Line = line;
            // Keeps Position.y in step with the line so later stem calculations read a matching
            // position.
            Position.y = Staff.LineToY(Line);
        }

        public void HideFret() {
            if (circleSprite != null) {
                // The circle is made transparent rather than removed, so the group's size does not
                // change.
                circleSprite.Color = UnityEngine.Color.clear;
            }

            if (numberText!=null) {
                Items.Remove(numberText);
                numberText = null;
            }
        }

        /// <summary>
        /// Rebuilds the number text from the current fret, then moves the head to its string.
        /// </summary>
        public void UpdateFretPosition(int tuningsCount) {
            CreateNumberText();
            UpdateGuitarString(tuningsCount);
        }

        void CreateNumberText() {
            // Drops the previous number text so repeated calls never stack two numbers.
            if (numberText != null) {
                Items.Remove(numberText);
                numberText = null;
            }

            var text = IsGhostNote ? "X" : GuitarFret.ToString();
            numberText = new VectorText(
                NoteView.MusicFont.TextFont,
                text,
                0.45f,
                TextAlignment.Center,
                VerticalTextAlignment.Center);
            numberText.Color = WhiteColor;
            numberText.Position.x += 18.5f;
            Items.Add(numberText);
        }

        void RequestParenthesesIfNeeded(Notehead notehead) {
            // Nothing happens for a null notehead, an unset Parentheses value or an explicit No.
            if (notehead?.Parentheses == null ||
                notehead.Parentheses.Value == YesNo.No) {
                return;
            }

            NoteView.ParenthesesRequest = true;
        }

        void UpdateGuitarString(int tuningsCount) {
            Line = tuningsCount - GuitarString + 1;
            Position.y = Staff.LineToY(Line);
        }
    }
}
