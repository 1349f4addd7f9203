using UnityEngine;

namespace Component_MusicView.Helpers
{
    public static class SpriteExtensions
    {
        /// <summary>
        /// The sprite's size in pixels; callers halve it for the view's scale. No sprite has no size.
        /// </summary>
        public static Vector2 GetSize(this Sprite sprite)
        {
            if (sprite == null)
            {
                return Vector2.zero;
            }

            return sprite.rect.size;
        }

        /// <summary>
        /// The size that keeps the sprite's proportions at the given height.
        /// </summary>
        public static Vector2 GetSizeForHeight(this Sprite sprite, float height)
        {
            Vector2 size = sprite.GetSize();
            if (size.y <= 0f)
            {
                return new Vector2(height, height);
            }

            return new Vector2(height * size.x / size.y, height);
        }
    }
}
