using UnityEngine;

namespace Component_MusicView.Viewer
{
    /// <summary>
    /// One measure of a strip or a page, as the views place, cull, highlight and hit-test it. X and
    /// Y are in the content's coordinates, Y at the top edge.
    /// </summary>
    public interface IMusicViewMeasure
    {
        float X { get; }

        float Y { get; }

        float Width { get; }

        float Height { get; }

        /// <summary>
        /// How far the drawing reaches past Width (a tie or a long label).
        /// </summary>
        float ExtraWidth { get; }

        GameObject GameObject { get; }

        /// <summary>
        /// Progress through the measure: below 0 not yet played, above 1 played, in between the
        /// fraction played so far.
        /// </summary>
        void ChangeHighlight(float progress);

        /// <summary>
        /// X inside the measure of a fraction of its time (0 at its start, 1 at its end).
        /// </summary>
        float CalculatePositionX(float displacement);

        /// <summary>
        /// The fraction of the measure's time at an x inside it; the inverse of CalculatePositionX.
        /// </summary>
        float GetDisplacementInMeasure(float x);

        void SetVisible(bool visible);
    }
}
