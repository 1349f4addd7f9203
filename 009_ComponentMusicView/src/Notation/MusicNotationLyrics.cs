namespace Component_MusicView.Notation
{
    /// <summary>
    /// A lyric syllable (or a note name) placed at a fraction across its measure.
    /// </summary>
    public class MusicNotationLyrics
    {
        public string Text;
        public float Displacement;
    }
}
