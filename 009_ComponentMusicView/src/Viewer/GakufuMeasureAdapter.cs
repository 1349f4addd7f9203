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
            List<Vector2> points = GetPoints();
            if (displacement <= points[0].y)
            {
                return points[0].x;
            }

            for (int i = 1; i < points.Count; i++)
            {
                if (displacement <= points[i].y)
                {
                    float t = (displacement - points[i - 1].y) / (points[i].y - points[i - 1].y);
                    return Mathf.Lerp(points[i - 1].x, points[i].x, t);
                }
            }

            return points[points.Count - 1].x;
        }

        public float GetDisplacementInMeasure(float x)
        {
            List<Vector2> points = GetPoints();
            if (x <= points[0].x)
            {
                return points[0].y;
            }

            for (int i = 1; i < points.Count; i++)
            {
                if (x <= points[i].x)
                {
                    float t = (x - points[i - 1].x) / (points[i].x - points[i - 1].x);
                    return Mathf.Lerp(points[i - 1].y, points[i].y, t);
                }
            }

            return points[points.Count - 1].y;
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
