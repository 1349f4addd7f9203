// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture, Graphics.Blit and ImageConversion: textures keep their pixels
// (row 0 at the bottom, as in Unity); LoadImage/EncodeToPNG/EncodeToJPG go through the StbImageSharp/StbImageWriteSharp packages.
using System;
using System.IO;

namespace UnityEngine
{
  public enum TextureFormat
  {
    Alpha8 = 1,
    ARGB4444 = 2,
    RGB24 = 3,
    RGBA32 = 4,
    ARGB32 = 5,
    RGB565 = 7,
    R16 = 9,
    DXT1 = 10,
    DXT5 = 12,
    RGBA4444 = 13,
    BGRA32 = 14,
    RHalf = 15,
    RGFloat = 19,
    RGBAFloat = 20,
  }

  public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

  public class Texture : Object
  {
    internal int widthValue;
    internal int heightValue;

    public virtual int width { get => widthValue; set => widthValue = value; }
    public virtual int height { get => heightValue; set => heightValue = value; }
    public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

    /// <summary>Pixels, row by row from the bottom row up.</summary>
    internal Color32[] pixels = Array.Empty<Color32>();

    internal Color32 PixelAt(int x, int y)
    {
      if (widthValue == 0 || heightValue == 0) return default;
      x = Mathf.Clamp(x, 0, widthValue - 1);
      y = Mathf.Clamp(y, 0, heightValue - 1);
      return pixels[y * widthValue + x];
    }

    internal Color SampleBilinear(float u, float v)
    {
      if (widthValue == 0 || heightValue == 0) return default;
      var x = u * widthValue - 0.5f;
      var y = v * heightValue - 0.5f;
      var x0 = Mathf.FloorToInt(x);
      var y0 = Mathf.FloorToInt(y);
      var fx = x - x0;
      var fy = y - y0;
      Color a = PixelAt(x0, y0), b = PixelAt(x0 + 1, y0), c = PixelAt(x0, y0 + 1), d = PixelAt(x0 + 1, y0 + 1);
      var bottom = a * (1f - fx) + b * fx;
      var top = c * (1f - fx) + d * fx;
      return bottom * (1f - fy) + top * fy;
    }
  }

  public sealed class Texture2D : Texture
  {
    public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
    {
      if (width < 0 || height < 0) throw new UnityException("Failed to create texture because of invalid parameters.");
      format = textureFormat;
      Allocate(width, height);
    }

    public TextureFormat format { get; private set; }

    public static Texture2D whiteTexture
    {
      get
      {
        var t = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
        t.SetPixels32(Fill(16, new Color32(255, 255, 255, 255)));
        return t;
      }
    }

    private static Color32[] Fill(int n, Color32 c)
    {
      var a = new Color32[n];
      for (var i = 0; i < n; i++) a[i] = c;
      return a;
    }

    private void Allocate(int w, int h)
    {
      widthValue = w;
      heightValue = h;
      pixels = new Color32[w * h];
    }

    public bool Resize(int width, int height)
    {
      Allocate(width, height);
      return true;
    }

    /// <summary>
    /// This body is empty because pixels is the only copy, so Blit and the encoders see edits at
    /// once. In Unity, SetPixel changes reach the GPU only after Apply.
    /// </summary>
    public void Apply() { }

    /// <summary>
    /// Coordinates outside the texture are always clamped to the edge here. Unity clamps or repeats
    /// them according to the texture's wrap mode.
    /// </summary>
    public Color GetPixel(int x, int y) => PixelAt(x, y);

    public void SetPixel(int x, int y, Color color)
    {
      if (x < 0 || y < 0 || x >= widthValue || y >= heightValue) return;
      pixels[y * widthValue + x] = color;
    }

    public void SetPixels32(Color32[] colors)
    {
      if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height");
      Array.Copy(colors, pixels, pixels.Length);
    }

    /// <summary>Copies a block of RenderTexture.active into this texture at (destX, destY).</summary>
    public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, false);

    public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
    {
      var src = RenderTexture.active;
      if (src == null) throw new UnityException("ReadPixels called without an active RenderTexture");
      var sx = Mathf.RoundToInt(source.x);
      var sy = Mathf.RoundToInt(source.y);
      var w = Mathf.RoundToInt(source.width);
      var h = Mathf.RoundToInt(source.height);
      for (var j = 0; j < h; j++)
        for (var i = 0; i < w; i++)
          if (sx + i < src.widthValue && sy + j < src.heightValue)
            SetPixel(destX + i, destY + j, src.pixels[(sy + j) * src.widthValue + sx + i]);
    }

    public bool LoadImage(byte[] data) => ImageConversion.LoadImage(this, data, false);
    public bool LoadImage(byte[] data, bool markNonReadable) => ImageConversion.LoadImage(this, data, markNonReadable);
    public byte[] EncodeToPNG() => ImageConversion.EncodeToPNG(this);
    public byte[] EncodeToJPG() => ImageConversion.EncodeToJPG(this);
    public byte[] EncodeToJPG(int quality) => ImageConversion.EncodeToJPG(this, quality);

    internal void SetDecoded(int w, int h, byte[] rgbaTopDown, TextureFormat newFormat)
    {
      format = newFormat;
      Allocate(w, h);
      for (var y = 0; y < h; y++)
      {
        var srcRow = (h - 1 - y) * w * 4;
        for (var x = 0; x < w; x++)
        {
          var s = srcRow + x * 4;
          pixels[y * w + x] = new Color32(rgbaTopDown[s], rgbaTopDown[s + 1], rgbaTopDown[s + 2], rgbaTopDown[s + 3]);
        }
      }
    }

    internal byte[] ToTopDown(int components)
    {
      var bytes = new byte[widthValue * heightValue * components];
      for (var y = 0; y < heightValue; y++)
      {
        var dstRow = (heightValue - 1 - y) * widthValue * components;
        for (var x = 0; x < widthValue; x++)
        {
          var p = pixels[y * widthValue + x];
          var d = dstRow + x * components;
          bytes[d] = p.r; bytes[d + 1] = p.g; bytes[d + 2] = p.b;
          if (components == 4) bytes[d + 3] = p.a;
        }
      }
      return bytes;
    }
  }

  public static class ImageConversion
  {

    /// <summary>
    /// markNonReadable is ignored, so the texture stays readable, whereas in Unity true makes it
    /// non-readable. Data that cannot be decoded returns false and leaves the texture untouched,
    /// while Unity swaps in a small error image. Through stb, formats other than PNG and JPG also
    /// load, and every non-JPG becomes ARGB32.
    /// </summary>
    public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
    {
      if (tex == null || data == null || data.Length == 0) return false;
      try
      {
        var image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
        var isJpg = data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8;
        tex.SetDecoded(image.Width, image.Height, image.Data, isJpg ? TextureFormat.RGB24 : TextureFormat.ARGB32);
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// This always writes four channels, so even an RGB24 texture's PNG carries alpha. Unity writes
    /// no alpha channel for RGB24 textures.
    /// </summary>
    public static byte[] EncodeToPNG(this Texture2D tex)
    {
      using (var stream = new MemoryStream())
      {
        new StbImageWriteSharp.ImageWriter().WritePng(tex.ToTopDown(4), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
        return stream.ToArray();
      }
    }

    public static byte[] EncodeToJPG(this Texture2D tex) => EncodeToJPG(tex, 75);

    public static byte[] EncodeToJPG(this Texture2D tex, int quality)
    {
      using (var stream = new MemoryStream())
      {
        new StbImageWriteSharp.ImageWriter().WriteJpg(tex.ToTopDown(3), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, Mathf.Clamp(quality, 1, 100));
        return stream.ToArray();
      }
    }
  }

  public class RenderTexture : Texture
  {
    public static RenderTexture active { get; set; }

    public RenderTexture(int width, int height, int depth)
    {
      widthValue = width;
      heightValue = height;
      pixels = new Color32[width * height];
    }

    public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height, 0);

    public static void ReleaseTemporary(RenderTexture temp) { }

    public bool Create() => true;

    public void DiscardContents() { }
  }

  public static class Graphics
  {
    /// <summary>Scales the source into the destination (bilinear), as a plain copy shader would.</summary>
    public static void Blit(Texture source, RenderTexture dest)
    {
      if (source == null) return;
      var target = dest ?? RenderTexture.active;
      if (target == null) return;
      for (var y = 0; y < target.heightValue; y++)
        for (var x = 0; x < target.widthValue; x++)
          target.pixels[y * target.widthValue + x] = source.SampleBilinear((x + 0.5f) / target.widthValue, (y + 0.5f) / target.heightValue);
    }
  }
}
