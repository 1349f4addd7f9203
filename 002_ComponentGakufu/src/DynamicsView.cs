/*
 * Draws dynamics text in the music font's dynamics typeface at 0.6 scale.
 */
using Component_Vector;

namespace Component_Gakufu
{
    public class DynamicsView : VectorText
    {
        private const float Scale = 0.6f;

        public DynamicsView(MusicFont musicFont, string text)
            : base(musicFont.Dynamics.Font, text, Scale)
        {
        }
    }
}
