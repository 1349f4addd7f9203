/*
 * Records drawing calls as small objects so they can be replayed into a VertexHelper. Each static
 * factory fills one RenderCommand with a Kind and only the fields that kind uses. Execute switches
 * on that Kind and calls the matching VertexHelper extension with the same values. A command keeps
 * no mesh state of its own, so one list of commands can be executed any number of times.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Component_MusicView.Helpers
{
    /// <summary>
    /// One shape of a measure, recorded when the measure is laid out and drawn into the mesh each
    /// time the graphic is rebuilt (see VertexHelperExtensions for the shapes).
    /// </summary>
    public class RenderCommand
    {
        /// <summary>
        /// Decides which fields Execute reads; fields a kind does not set keep their defaults and
        /// are ignored.
        /// </summary>
        private Kind kind;
        private Sprite sprite;
        private Vector2 start;
        /// <summary>
        /// Reused per kind: the sprite's size, or the far point of a slanted line.
        /// </summary>
        private Vector2 end;
        /// <summary>
        /// The length of a straight line, or the width of a tie.
        /// </summary>
        private float length;
        private float height;
        private float thickness;
        /// <summary>
        /// Only ties set this, and it is passed to DrawTie unchanged.
        /// </summary>
        private int direction;
        private Color color;

        private enum Kind
        {
            Sprite,
            SpriteFlipV,
            LineH,
            LineV,
            LineSlantedH,
            Tie
        }

        public static RenderCommand DrawSprite(Sprite sprite, Vector2 center, Vector2 size, Color color)
        {
            // For sprites, start holds the center and end holds the size, so the line fields are
            // reused rather than adding new ones.
            return new RenderCommand { kind = Kind.Sprite, sprite = sprite, start = center, end = size, color = color };
        }

        public static RenderCommand DrawSpriteFlipV(Sprite sprite, Vector2 center, Vector2 size, Color color)
        {
            return new RenderCommand { kind = Kind.SpriteFlipV, sprite = sprite, start = center, end = size, color = color };
        }

        public static RenderCommand DrawLineH(Vector2 start, float length, float thickness, Color color, Sprite sprite)
        {
            return new RenderCommand { kind = Kind.LineH, start = start, length = length, thickness = thickness, color = color, sprite = sprite };
        }

        public static RenderCommand DrawLineV(Vector2 start, float length, float thickness, Color color, Sprite sprite)
        {
            return new RenderCommand { kind = Kind.LineV, start = start, length = length, thickness = thickness, color = color, sprite = sprite };
        }

        public static RenderCommand DrawLineSlantedH(Vector2 start, Vector2 end, float thickness, Color color, Sprite sprite)
        {
            return new RenderCommand { kind = Kind.LineSlantedH, start = start, end = end, thickness = thickness, color = color, sprite = sprite };
        }

        public static RenderCommand DrawTie(Vector2 start, float width, float height, int direction, float thickness, Color color, Sprite sprite)
        {
            return new RenderCommand { kind = Kind.Tie, start = start, length = width, height = height, direction = direction, thickness = thickness, color = color, sprite = sprite };
        }

        public void Execute(VertexHelper vh)
        {
            // A kind with no case here draws nothing; each case must pass its arguments in the
            // order its extension method expects.
            switch (kind)
            {
                case Kind.Sprite:
                    vh.DrawSprite(sprite, start, end, color);
                    break;
                case Kind.SpriteFlipV:
                    vh.DrawSpriteFlipV(sprite, start, end, color);
                    break;
                case Kind.LineH:
                    vh.DrawLineH(start, length, thickness, color, sprite);
                    break;
                case Kind.LineV:
                    vh.DrawLineV(start, length, thickness, color, sprite);
                    break;
                case Kind.LineSlantedH:
                    vh.DrawLineSlantedH(start, end, thickness, color, sprite);
                    break;
                case Kind.Tie:
                    vh.DrawTie(start, length, height, direction, thickness, color, sprite);
                    break;
            }
        }
    }
}
