/*
 * Pairs a left and a right Barline in two public fields.
 */
using Component_MusicXml;

namespace Component_Gakufu
{
    public class BarlinesData
    {
        public Barline Left;

        public Barline Right;
    }
}
