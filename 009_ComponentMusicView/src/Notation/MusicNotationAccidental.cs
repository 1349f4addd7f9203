/*
 * Holds one accidental's kind and staff line, plus the column and horizontal offset assigned by
 * its group.
 */
namespace Component_MusicView.Notation
{
    public class MusicNotationAccidental
    {
        public int Accidental;
        public int Column;
        public float Line;
        public float OffsetX;
    }
}
