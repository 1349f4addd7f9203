/*
 * Extension methods that classify a MusicViewMode by instrument and notation type; any mode a
 * method does not list returns false.
 */
namespace Component_MusicView.Viewer
{
    public static class MusicViewModeHelper
    {
        /// <summary>
        /// True for both bass score modes and bass tab.
        /// </summary>
        public static bool IsBass(this MusicViewMode mode)
        {
            switch (mode)
            {
                case MusicViewMode.StandardBassScore:
                case MusicViewMode.TransposedBassScore:
                case MusicViewMode.BassTab:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// GuitarScore counts as a score but not as transposed, and neither tab mode is a score.
        /// </summary>
        public static bool IsScore(this MusicViewMode mode)
        {
            return mode == MusicViewMode.GuitarScore
                   || mode == MusicViewMode.StandardBassScore
                   || mode == MusicViewMode.TransposedTrebleScore
                   || mode == MusicViewMode.TransposedBassScore;
        }

        public static bool IsTab(this MusicViewMode mode)
        {
            return mode == MusicViewMode.GuitarTab
                   || mode == MusicViewMode.BassTab;
        }

        public static bool IsTransposedScore(this MusicViewMode mode)
        {
            return mode == MusicViewMode.TransposedTrebleScore
                   || mode == MusicViewMode.TransposedBassScore;
        }
    }
}
