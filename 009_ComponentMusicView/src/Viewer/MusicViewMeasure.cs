using System.Collections.Generic;
using Component_MusicView.Notation;
using UnityEngine;
using UnityEngine.UI;

namespace Component_MusicView.Viewer
{
    /// <summary>
    /// One measure of the strip, a graphic laid out by Initialize from left to right in buckets.
    /// The time at the start of a bucket is drawn at the bucket's anchor (its Left room plus half
    /// its Center) and times between two buckets fall between their anchors; the measure's end is
    /// its right edge.
    /// </summary>
    public abstract class MusicViewMeasure : MaskableGraphic, IMusicViewMeasure
    {
        protected static readonly Color32 WhiteColor32 = new Color32(255, 255, 255, 255);

        protected readonly List<MusicViewMeasureBucket> Buckets = new List<MusicViewMeasureBucket>();

        protected float contentStart;
        protected float contentWidth;
        protected float height;
        protected MusicView musicView;
        protected float width;
        protected float x;

        public MusicViewMeasure NextMeasure { get; set; }

        public float X
        {
            get { return x; }
        }

        public float Y
        {
            get { return rectTransform.anchoredPosition.y; }
        }

        public float Width
        {
            get { return width; }
        }

        public float Height
        {
            get { return height; }
        }

        public virtual float ExtraWidth
        {
            get { return 0f; }
        }

        public GameObject GameObject
        {
            get { return gameObject; }
        }

        /// <summary>
        /// Lays the measure out at x for the given measure number (1-based) and returns its width.
        /// </summary>
        public abstract float Initialize(MusicView musicView, MusicViewMeasure previousMeasure, float x, MusicNotationSong notation, int measure, int channel, int transpose, float scaleFactor, bool isBass, bool isTransposed);

        public float CalculatePositionX(float displacement)
        {
            return Map(GetPoints(), displacement, 1);
        }

        public virtual void ChangeHighlight(float progress)
        {
        }

        public float GetDisplacementInMeasure(float x)
        {
            return Map(GetPoints(), x, 0);
        }

        /// <summary>
        /// Reads the points (rising in x and y) as a line: the other coordinate where coordinate
        /// <paramref name="from"/> (0 for x, 1 for y) has the value, held at the ends; 0 without points.
        /// </summary>
        public static float Map(List<Vector2> points, float value, int from)
        {
            int to = 1 - from;
            if (points.Count == 0)
            {
                return 0f;
            }

            if (value <= points[0][from])
            {
                return points[0][to];
            }

            for (int i = 1; i < points.Count; i++)
            {
                if (value <= points[i][from])
                {
                    float t = (value - points[i - 1][from]) / (points[i][from] - points[i - 1][from]);
                    return Mathf.Lerp(points[i - 1][to], points[i][to], t);
                }
            }

            return points[points.Count - 1][to];
        }

        public void SetVisible(bool visible)
        {
            if (gameObject.activeSelf != visible)
            {
                gameObject.SetActive(visible);
            }
        }

        /// <summary>
        /// (anchor x, displacement) of each bucket, then the right edge at the last bucket's end;
        /// a point that does not move right is left out.
        /// </summary>
        private List<Vector2> GetPoints()
        {
            var points = new List<Vector2>();
            float left = 0f;
            foreach (MusicViewMeasureBucket bucket in Buckets)
            {
                AddPoint(points, new Vector2(left + bucket.Left + bucket.Center * 0.5f, bucket.DisplacementStart));
                left += bucket.Size;
            }

            if (Buckets.Count > 0)
            {
                AddPoint(points, new Vector2(left, Buckets[Buckets.Count - 1].DisplacementEnd));
            }

            return points;
        }

        private static void AddPoint(List<Vector2> points, Vector2 point)
        {
            if (points.Count == 0 || (point.x > points[points.Count - 1].x && point.y >= points[points.Count - 1].y))
            {
                points.Add(point);
            }
        }
    }
}
