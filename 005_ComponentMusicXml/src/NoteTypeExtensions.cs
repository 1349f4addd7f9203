namespace Component_MusicXml
{
    /// <summary>
    /// Facts about note values that the engraver needs.
    /// </summary>
    public static class NoteTypeExtensions
    {
        /// <summary>
        /// Flags (or beams) a stemmed note of that value carries: eighth 1 ... 1024th 8, else 0.
        /// </summary>
        public static int GetFlagCount(this NoteTypeValue noteType)
        {
            switch (noteType)
            {
                case NoteTypeValue.eighth: return 1;
                case NoteTypeValue._16th: return 2;
                case NoteTypeValue._32nd: return 3;
                case NoteTypeValue._64th: return 4;
                case NoteTypeValue._128th: return 5;
                case NoteTypeValue._256th: return 6;
                case NoteTypeValue._512th: return 7;
                case NoteTypeValue._1024th: return 8;
                default: return 0;
            }
        }

        /// <summary>
        /// The room a note of that value takes after it, in staff spaces: longer values take more
        /// but not in proportion (a half takes 5, a quarter 3.5, an eighth 3). A dotted note takes
        /// half way to the next longer value. A note without a type takes as much as a quarter.
        /// </summary>
        public static float GetAdvance(NoteTypeValue noteType, bool dotted)
        {
            var advance = GetAdvance(noteType);
            if (!dotted || noteType == NoteTypeValue.Unspecified || noteType == NoteTypeValue.maxima)
                return advance;
            return (advance + GetAdvance(noteType + 1)) / 2f;
        }

        /// <summary>
        /// Whether a note of that value is drawn with a stem: all but whole notes and breves (and
        /// notes without a type).
        /// </summary>
        public static bool HasStem(this NoteTypeValue noteType)
        {
            switch (noteType)
            {
                case NoteTypeValue.Unspecified:
                case NoteTypeValue.whole:
                case NoteTypeValue.breve:
                    return false;
                default:
                    return true;
            }
        }

        private static float GetAdvance(NoteTypeValue noteType)
        {
            switch (noteType)
            {
                case NoteTypeValue._1024th:
                case NoteTypeValue._512th:
                case NoteTypeValue._256th:
                case NoteTypeValue._128th:
                case NoteTypeValue._64th:
                    return 1.75f;
                case NoteTypeValue._32nd: return 2f;
                case NoteTypeValue._16th: return 2.5f;
                case NoteTypeValue.eighth: return 3f;
                case NoteTypeValue.quarter: return 3.5f;
                case NoteTypeValue.half: return 5f;
                case NoteTypeValue.whole: return 7f;
                case NoteTypeValue.breve: return 8f;
                case NoteTypeValue.@long: return 9f;
                case NoteTypeValue.maxima: return 10f;
                default: return 3.5f;
            }
        }
    }
}
