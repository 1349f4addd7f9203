using System.Linq;
using Component_Vector;

namespace Component_Gakufu
{
    /// <summary>
    /// A harmonic marking written as a direction over a note ("N.H.", "A.H.", "harm." ...).
    /// </summary>
    public class HarmonicView : VectorText
    {
        private static readonly string[] AllowedHarmonics =
        {
            "N.H.", "A.H.", "P.H.", "T.H.", "S.H.", "H.H.", "harm.", "Harm.", "Harmonic", "harmonic",
            "Natural Harmonic", "Artificial Harmonic", "Pinch Harmonic", "Tapped Harmonic", "Semi Harmonic"
        };

        private const float Scale = 0.45f;

        public HarmonicView(MusicFont musicFont, string text)
            : base(musicFont.TextFont, text, Scale)
        {
        }

        /// <summary>
        /// The text is a harmonic marking and stands over a note: the column has a note that is not
        /// a rest on that staff.
        /// </summary>
        public static bool IsHarmonic(MeasureColumnView column, int staffIndex, string text)
        {
            if (!AllowedHarmonics.Contains(text))
                return false;

            var staff = column.GetStaff(staffIndex);
            return staff != null && staff.Notes.Any(n => !n.IsRest);
        }
    }
}
