namespace Component_MusicView.Viewer
{
    /// <summary>
    /// What the strip shows. The score modes differ in clef and written octave: the transposed
    /// ones are written an octave above the sound, as guitar and bass parts are. The player's own
    /// names map onto them: a plain score is in the treble clef (Score), the lower piano staff in
    /// the bass clef (PianoBottom), and a bass guitar part in the bass clef an octave up
    /// (BassScore).
    /// </summary>
    public enum MusicViewMode
    {
        GuitarScore,
        GuitarTab,
        Lyrics,
        StandardBassScore,
        BassTab,
        TransposedTrebleScore,
        TransposedBassScore,

        Score = GuitarScore,
        PianoBottom = StandardBassScore,
        BassScore = TransposedBassScore
    }
}
