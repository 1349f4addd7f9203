using System;
using System.Collections.Generic;
using UnityEngine;

namespace Component_Vector
{
  /// <summary>
  /// A bitmap font asset that maps characters to sprites, with a per-character advance, pair
  /// kerning and an optional parent font for anything it lacks. After deserialization the entries
  /// are copied into two dictionaries that the lookups use, and each lookup walks the inherits
  /// chain. MeasureText and VectorRenderer.DrawText step through a string with the same advance and
  /// kerning rules, so the measured width matches the drawn width.
  /// </summary>
  [CreateAssetMenu]
  public class VectorFont : ScriptableObject, ISerializationCallbackReceiver
  {
    [SerializeField]
    public Entry[] entries;

    [SerializeField]
    public VectorFont inherits;

    [SerializeField]
    public Kern[] kerns;

    [NonSerialized]
    private readonly Dictionary<char, float> advances = new Dictionary<char, float>();
    [NonSerialized]
    private readonly Dictionary<char, Sprite> sprites = new Dictionary<char, Sprite>();

    /// <summary>
    /// An advance is a multiple of the glyph's scaled sprite width. With no entry anywhere in the
    /// chain it is 1, one full sprite width.
    /// </summary>
    public float GetAdvance(char current)
    {
      var result = default(float);

      if (advances.TryGetValue(current, out result) == true)
      {
        return result;
      }

      if (inherits != null)
      {
        return inherits.GetAdvance(current);
      }

      return 1.0f;
    }

    /// <summary>
    /// Linear scan where the first matching pair wins. Like the advance, the amount is in units of
    /// the current glyph's sprite width, so -0.1 on a 10-wide glyph pulls the next one 1 unit
    /// closer.
    /// </summary>
    public float GetKerning(char current, char next)
    {
      for (var i = 0; i < kerns.Length; i++)
      {
        var entry = kerns[i];

        // Check for match
        if (entry.From == current && entry.To == next)
        {
          return entry.Amount;
        }
      }

      if (inherits != null)
      {
        return inherits.GetKerning(current, next);
      }

      return 0.0f;
    }

    public Sprite GetSprite(char current)
    {
      var sprite = default(Sprite);

      if (sprites.TryGetValue(current, out sprite) == true)
      {
        return sprite;
      }

      if (inherits != null)
      {
        return inherits.GetSprite(current);
      }

      return null;
    }

    public float MeasureText(string text, float scale = 1.0f)
    {
      var width = default(float);
      var height = default(float);
      var offsetY = default(float);

      MeasureText(text, scale, out width, out height, out offsetY);

      return width;
    }

    /// <summary>
    /// Skips characters that have no sprite, including spaces that have none. Spaces and tabs only
    /// advance and add no height. Heights use the Y-down anchor: a 20-tall glyph with anchor y 0.75
    /// reaches 15 above its pivot and 5 below, giving height 20 and offsetY 15, which is the drop
    /// from the box top to the pivot line. Two 10-wide glyphs with advance 1 and kerning -0.1
    /// between them measure 19 wide.
    /// </summary>
    public void MeasureText(string text, float scale, out float width, out float height, out float offsetY)
    {
      width = 0;
      height = 0;
      offsetY = 0;

      if (text == null)
      {
        return;
      }

      var currentWidth = 0.0f;
      var highestHeight = 0.0f;
      var lowestHeight = 0.0f;

      for (var i = 0; i < text.Length; i++)
      {
        var current = text[i];
        var sprite = GetSprite(current);

        if (sprite == null)
        {
          continue;
        }

        var spriteSize = sprite.GetSize() * scale;

        if (current == ' ' || current == '\t')
        {
          currentWidth += GetAdvance(current) * spriteSize.x;
        }
        else
        {
          var spriteAnchor = sprite.GetAnchor();

          var heightLow = -spriteSize.y * spriteAnchor.y;
          var heightHigh = spriteSize.y * (1.0f - spriteAnchor.y);

          if (heightLow < lowestHeight) lowestHeight = heightLow;
          if (heightHigh > highestHeight) highestHeight = heightHigh;

          currentWidth += GetAdvance(current) * spriteSize.x;

          if (i < text.Length - 1)
          {
            currentWidth += GetKerning(current, text[i + 1]) * spriteSize.x;
          }
        }
      }

      width = currentWidth;
      offsetY = -lowestHeight;
      height = highestHeight - lowestHeight;
    }

    /// <summary>
    /// Rebuilds both lookups from entries. A later entry for the same character replaces an earlier
    /// one.
    /// </summary>
    public void OnAfterDeserialize()
    {
      // Fill dictionaries
      sprites.Clear();
      advances.Clear();

      for (var i = 0; i < entries.Length; i++)
      {
        var entry = entries[i];

        sprites[entry.Character] = entry.Sprite;

        if (Mathf.Approximately(entry.Advance, 0.0f) == false)
        {
          advances[entry.Character] = entry.Advance;
        }
      }
    }

    public void OnBeforeSerialize()
    {
    }

    /// <summary>
    /// Updates every entry whose sprite has that name, but only the serialized array. Lookups keep
    /// the old advance until the asset is deserialized again.
    /// </summary>
    public void SetAdvanceOfEntryWithSpriteName(string spriteName, float advance)
    {
      for (var i = 0; i < entries.Length; i++)
      {
        var entry = entries[i];

        if (entry.Sprite != null && entry.Sprite.name == spriteName)
        {
          entries[i].Advance = advance;
        }
      }
    }

    [Serializable]
    public struct Entry
    {
      public char Character;
      public Sprite Sprite;
      public float Advance;
    }

    [Serializable]
    public struct Kern
    {
      public char From;
      public char To;
      public float Amount;
    }
  }
}
