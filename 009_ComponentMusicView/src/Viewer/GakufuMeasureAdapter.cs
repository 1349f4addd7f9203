using System.Collections.Generic;
using Component_Gakufu;
using UnityEngine;

namespace Component_MusicView.Viewer
{
    /// <summary>
    /// A measure of a MusicXML score view seen as a measure of the strip or page. Time inside the
    /// measure maps to x through its columns: each column stands at its tick's fraction of the
    /// measure, and the measure's right edge at 1.
    /// </summary>
    public class GakufuMeasureAdapter : IMusicViewMeasure
    {
        private readonly MeasureView measureView;

        public GakufuMeasureAdapter(MeasureView measureView)
        {
            this.measureView = measureView;
        }

        public float X
        {
            get { return measureView.RectTransform.anchoredPosition.x; }
        }

        public float Y
        {
            get { return measureView.RectTransform.anchoredPosition.y; }
        }

        public float Width
        {
            get { return measureView.Width; }
        }

        public float Height
        {
            get { return measureView.Height; }
        }

        public float ExtraWidth
        {
            get { return measureView.ExtraWidth; }
        }

        public GameObject GameObject
        {
            get { return measureView.gameObject; }
        }

        /// <summary>
        /// A score measure has no highlight of its own.
        /// </summary>
        public void ChangeHighlight(float progress)
        {
        }

        public float CalculatePositionX(float displacement)
        {
            return MusicViewMeasure.Map(GetPoints(), displacement, 1);
        }

        public float GetDisplacementInMeasure(float x)
        {
            return MusicViewMeasure.Map(GetPoints(), x, 0);
        }

        public void SetVisible(bool visible)
        {
            if (measureView.gameObject.activeSelf != visible)
            {
                measureView.gameObject.SetActive(visible);
            }
        }

        /// <summary>
        /// (x, fraction of the measure) of each column, rising in both, then the right edge at 1.
        /// </summary>
        private List<Vector2> GetPoints()
        {
            var points = new List<Vector2>();
            float length = Mathf.Max(measureView.MeasureData.HighestTick, 1f);
            foreach (MeasureColumnView column in measureView.Columns)
            {
                var point = new Vector2(column.Position.x, Mathf.Clamp01(column.Tick / length));
                if (points.Count == 0 || (point.x > points[points.Count - 1].x && point.y > points[points.Count - 1].y))
                {
                    points.Add(point);
                }
            }

            if (points.Count == 0 || points[points.Count - 1].x < measureView.Width)
            {
                points.Add(new Vector2(measureView.Width, 1f));
            }

            return points;
        }
    }
}
