using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

namespace Component_MusicView.Helpers
{
    /// <summary>
    /// Quads and strips for a Graphic's mesh, in the graphic's local coordinates (y up). Each shape
    /// is mapped over the whole of its sprite's area of the texture.
    /// </summary>
    public static class VertexHelperExtensions
    {
        private const int TieSegments = 16;

        /// <summary>
        /// The sprite stretched over a size centred on center.
        /// </summary>
        public static void DrawSprite(this VertexHelper vh, Sprite sprite, Vector2 center, Vector2 size, Color color)
        {
            Vector2 half = size * 0.5f;
            Vector4 uv = DataUtility.GetOuterUV(sprite);
            AddQuad(vh, center - half, center + new Vector2(-half.x, half.y), center + half, center + new Vector2(half.x, -half.y), color, uv);
        }

        /// <summary>
        /// As DrawSprite, upside down (a flag on a stem going down).
        /// </summary>
        public static void DrawSpriteFlipV(this VertexHelper vh, Sprite sprite, Vector2 center, Vector2 size, Color color)
        {
            Vector2 half = size * 0.5f;
            Vector4 uv = DataUtility.GetOuterUV(sprite);
            AddQuad(vh, center - half, center + new Vector2(-half.x, half.y), center + half, center + new Vector2(half.x, -half.y), color, new Vector4(uv.x, uv.w, uv.z, uv.y));
        }

        /// <summary>
        /// A horizontal line from start to the right (left for a negative length), thickness high
        /// and centred on start's y.
        /// </summary>
        public static void DrawLineH(this VertexHelper vh, Vector2 start, float length, float thickness, Color color, Sprite sprite)
        {
            DrawLineSlantedH(vh, start, start + new Vector2(length, 0f), thickness, color, sprite);
        }

        /// <summary>
        /// A vertical line from start up (down for a negative length), thickness wide and centred on
        /// start's x.
        /// </summary>
        public static void DrawLineV(this VertexHelper vh, Vector2 start, float length, float thickness, Color color, Sprite sprite)
        {
            float half = thickness * 0.5f;
            Vector2 end = start + new Vector2(0f, length);
            Vector4 uv = DataUtility.GetOuterUV(sprite);
            AddQuad(vh, start + new Vector2(half, 0f), start - new Vector2(half, 0f), end - new Vector2(half, 0f), end + new Vector2(half, 0f), color, uv);
        }

        /// <summary>
        /// A line from start to end whose ends are cut vertically, thickness high (a beam): the
        /// sprite runs along the line and its height across it.
        /// </summary>
        public static void DrawLineSlantedH(this VertexHelper vh, Vector2 start, Vector2 end, float thickness, Color color, Sprite sprite)
        {
            Vector2 half = new Vector2(0f, thickness * 0.5f);
            Vector4 uv = DataUtility.GetOuterUV(sprite);
            AddQuad(vh, start - half, start + half, end + half, end - half, color, uv);
        }

        /// <summary>
        /// An arc from start to start + (width, 0) whose middle rises height in direction (1 up, -1
        /// down); it is thickness thick in the middle and thins to nothing at the ends.
        /// </summary>
        public static void DrawTie(this VertexHelper vh, Vector2 start, float width, float height, int direction, float thickness, Color color, Sprite sprite)
        {
            Vector4 uv = DataUtility.GetOuterUV(sprite);
            int first = vh.currentVertCount;
            for (int i = 0; i <= TieSegments; i++)
            {
                float t = (float)i / TieSegments;
                // A parabola through both ends that reaches height at the middle.
                Vector2 point = start + new Vector2(width * t, direction * height * 4f * t * (1f - t));
                float halfThickness = thickness * 0.5f * Mathf.Sin(Mathf.PI * t);
                vh.AddVert(new Vector3(point.x, point.y + halfThickness), color, new Vector2(Mathf.Lerp(uv.x, uv.z, t), uv.w));
                vh.AddVert(new Vector3(point.x, point.y - halfThickness), color, new Vector2(Mathf.Lerp(uv.x, uv.z, t), uv.y));
            }

            for (int i = 0; i < TieSegments; i++)
            {
                int v = first + i * 2;
                vh.AddTriangle(v, v + 2, v + 1);
                vh.AddTriangle(v + 1, v + 2, v + 3);
            }
        }

        /// <summary>
        /// Corners in the order bottom-left, top-left, top-right, bottom-right of the uv rectangle
        /// (xMin, yMin, xMax, yMax).
        /// </summary>
        private static void AddQuad(VertexHelper vh, Vector2 bottomLeft, Vector2 topLeft, Vector2 topRight, Vector2 bottomRight, Color color, Vector4 uv)
        {
            int first = vh.currentVertCount;
            vh.AddVert(bottomLeft, color, new Vector2(uv.x, uv.y));
            vh.AddVert(topLeft, color, new Vector2(uv.x, uv.w));
            vh.AddVert(topRight, color, new Vector2(uv.z, uv.w));
            vh.AddVert(bottomRight, color, new Vector2(uv.z, uv.y));
            vh.AddTriangle(first, first + 1, first + 2);
            vh.AddTriangle(first + 2, first + 3, first);
        }
    }
}
