/*
 * Pairs a chord name with a float Displacement used for placement.
 */
namespace Component_MusicView.Notation
{
    public class MusicNotationHarmony
    {
        public string Chord;
        public float Displacement;
    }
}
