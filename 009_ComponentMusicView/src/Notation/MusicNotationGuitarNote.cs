namespace Component_MusicView.Notation
{
    /// <summary>
    /// Where a note is played on a fretted instrument: string index (0 is the lowest string) and
    /// fret. A string of -1 means the note has no place on the instrument. A struct, so every note
    /// holds its own copy and the fields can be passed as out arguments.
    /// </summary>
    public struct MusicNotationGuitarNote
    {
        public int GuitarString;
        public int GuitarFret;
    }
}
