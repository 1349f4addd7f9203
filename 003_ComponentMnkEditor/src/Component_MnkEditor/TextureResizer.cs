/*
 * Resizes a texture in place to exact dimensions while keeping its aspect ratio. The image is
 * scaled to fit, centred, and the leftover border is filled black. Scaling goes through a
 * temporary render texture, whose pixels are read back into the resized texture. ResizeData
 * decodes image bytes, applies that resize and re-encodes the result as JPEG.
 */
using UnityEngine;

namespace Component_MnkEditor
{
    public static class TextureResizer
    {
        public static void CustomResize(this Texture2D texture, int newWidth, int newHeight)
        {
            if (texture == null)
                return;

            if (newWidth < 1)
                newWidth = 1;

            if (newHeight < 1)
                newHeight = 1;

            var width = texture.width;
            var height = texture.height;

            var ratio = (float)width / height;
            var squareRatio = (float)newWidth / newHeight;

            var resultWidth = newWidth;
            var resultHeight = newHeight;

            var left = 0;
            var top = 0;

            // A source wider than the target keeps the full width, reduces the height and is
            // centred vertically. For example, 200x100 into 100x100 gives ratio 2, a 100x50 result
            // and a top offset of 25. Equal ratios skip both branches and fill the whole target.
            if (ratio > squareRatio)
            {
                resultWidth = newWidth;
                resultHeight = Mathf.CeilToInt(resultWidth / ratio);
                top = (newHeight - resultHeight) / 2;
            }
            else if (ratio < squareRatio)
            {
                resultHeight = newHeight;
                resultWidth = Mathf.CeilToInt(resultHeight * ratio);
                left = (newWidth - resultWidth) / 2;
            }

            // The previous render target is saved and restored afterwards, because ReadPixels
            // reads from whichever target is active.
            var active = RenderTexture.active;

            var temp = RenderTexture.GetTemporary(resultWidth, resultHeight);
            temp.Create();

            RenderTexture.active = temp;
            temp.DiscardContents();
            Graphics.Blit(texture, temp);

            try
            {
                texture.Resize(newWidth, newHeight);
                texture.filterMode = FilterMode.Bilinear;

                var color = (Color32)Color.black;
                var data = new Color32[newWidth * newHeight];

                for (var i = 0; i < newWidth * newHeight; i++)
                    data[i] = color;

                texture.SetPixels32(data);

                // Copies the scaled image from the active render texture into the black canvas at
                // offset left, top.
                texture.ReadPixels(new Rect(0, 0, resultWidth, resultHeight), left, top);
                texture.Apply();
            }
            catch
            {
                Debug.LogError("Texture not readable");
            }

            RenderTexture.active = active;
            RenderTexture.ReleaseTemporary(temp);
        }

        public static byte[] ResizeData(byte[] data, int width, int height, int quality)
        {
            // Starts at zero size; LoadImage replaces that size with the decoded image's size.
            var texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);
            texture.LoadImage(data);

            texture.CustomResize(width, height);

            var result = texture.EncodeToJPG(quality);

            UnityEngine.Object.Destroy(texture);

            return result;
        }
    }
}
