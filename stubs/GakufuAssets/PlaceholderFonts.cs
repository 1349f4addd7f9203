// Stand-in for the score assets of the Unity project (the MusicFont and its VectorFonts): blank sprites of plain sizes and glyph advances, so that layout runs on placeholder glyphs.
using System;
using System.Collections.Generic;
using System.Reflection;
using Component_Gakufu;
using Component_Vector;
using UnityEngine;

namespace GakufuAssets
{
  /// <summary>
  /// Makes the placeholder MusicFont that the score view is loaded with. Every sprite of the font is
  /// blank; its size (in staff spaces) and pivot follow the usual proportions of the symbol, so
  /// noteheads, stems, clefs and text take room as real glyphs would.
  /// </summary>
  public static class PlaceholderFonts
  {
    /// <summary>The staff space in canvas units.</summary>
    public const float SpaceHeight = 32f;

    // Width and height in staff spaces, then the pivot as a fraction from the lower-left corner.
    // Keys are "Group.Field" (the field of a nested data struct) or "Group.*" for the rest of it.
    private static readonly Dictionary<string, float[]> Sizes = new Dictionary<string, float[]>
    {
      { "WhiteSprite", new[] { 0.125f, 0.125f, 0.5f, 0.5f } },
      { "AntiAliasLineSprite", new[] { 0.125f, 0.125f, 0.5f, 0.5f } },
      { "CircleSprite", new[] { 1.875f, 1.875f, 0.5f, 0.5f } },

      { "Noteheads.*", new[] { 1.18f, 1f, 0f, 0.5f } },
      { "Noteheads.WholeSprite", new[] { 1.69f, 1f, 0f, 0.5f } },
      { "Noteheads.EmptyWholeSprite", new[] { 1.69f, 1f, 0f, 0.5f } },
      { "Noteheads.EmptyWholeBorderSprite", new[] { 1.69f, 1f, 0f, 0.5f } },
      { "Noteheads.SlashWhiteWhole", new[] { 1.69f, 1f, 0f, 0.5f } },
      { "Noteheads.SlashedWhole1Sprite", new[] { 1.69f, 1f, 0f, 0.5f } },
      { "Noteheads.SlashedWhole2Sprite", new[] { 1.69f, 1f, 0f, 0.5f } },
      { "Noteheads.DoubleWholeSprite", new[] { 2.5f, 1f, 0f, 0.5f } },
      { "Noteheads.SlashedDoubleWhole1Sprite", new[] { 2.5f, 1f, 0f, 0.5f } },
      { "Noteheads.SlashedDoubleWhole2Sprite", new[] { 2.5f, 1f, 0f, 0.5f } },
      { "Noteheads.LongSprite", new[] { 2.5f, 1f, 0f, 0.5f } },
      { "Noteheads.MaximaSprite", new[] { 3.5f, 1f, 0f, 0.5f } },
      { "Noteheads.ParenthesisLeftSprite", new[] { 0.4f, 1.5f, 0f, 0.5f } },
      { "Noteheads.ParenthesisRightSprite", new[] { 0.4f, 1.5f, 0f, 0.5f } },

      // Whole rests hang from their line, half rests sit on it.
      { "Rests.*", new[] { 1.2f, 2.8f, 0f, 0.5f } },
      { "Rests.WholeSprite", new[] { 1.13f, 0.5f, 0f, 1f } },
      { "Rests.HalfSprite", new[] { 1.13f, 0.5f, 0f, 0f } },
      { "Rests.BreveSprite", new[] { 0.5f, 1f, 0f, 1f } },

      // A flag hangs from the end of an up stem and stands on the end of a down stem.
      { "Flags.*", new[] { 1.05f, 3.2f, 0f, 1f } },
      { "Flags._8thDownSprite", new[] { 1.05f, 3.2f, 0f, 0f } },
      { "Flags._16thDownSprite", new[] { 1.05f, 3.2f, 0f, 0f } },
      { "Flags._32ndDownSprite", new[] { 1.05f, 3.2f, 0f, 0f } },
      { "Flags._64thDownSprite", new[] { 1.05f, 3.2f, 0f, 0f } },
      { "Flags._128thDownSprite", new[] { 1.05f, 3.2f, 0f, 0f } },
      { "Flags._256thDownSprite", new[] { 1.05f, 3.2f, 0f, 0f } },
      { "Flags._512thDownSprite", new[] { 1.05f, 3.2f, 0f, 0f } },
      { "Flags._1024thDownSprite", new[] { 1.05f, 3.2f, 0f, 0f } },

      { "Clefs.*", new[] { 2.7f, 4f, 0f, 0.5f } },
      { "Clefs.TrebleClefSprite", new[] { 2.7f, 7.5f, 0f, 0.5f } },
      { "Clefs.BassClefSprite", new[] { 2.7f, 3.2f, 0f, 0.7f } },
      { "Clefs.TabClefSprite", new[] { 1.5f, 5f, 0f, 0.5f } },
      { "Clefs.TabSmallClefSprite", new[] { 1.2f, 3.5f, 0f, 0.5f } },
      { "Clefs.PercussionClefSprite", new[] { 1f, 2f, 0f, 0.5f } },
      { "Clefs.EightSprite", new[] { 0.8f, 1f, 0.5f, 0.5f } },
      { "Clefs.FifteenSprite", new[] { 1.2f, 1f, 0.5f, 0.5f } },

      { "Accidentals.SharpSprite", new[] { 1f, 2.8f, 0f, 0.5f } },
      { "Accidentals.FlatSprite", new[] { 0.9f, 2.4f, 0f, 0.3f } },
      { "Accidentals.NaturalSprite", new[] { 0.7f, 2.7f, 0f, 0.5f } },

      { "Dots.AugmentationSprite", new[] { 0.4f, 0.4f, 0f, 0.5f } },
      { "Dots.RepeatSprite", new[] { 0.4f, 1.4f, 0f, 0.5f } },

      { "TimeSignature.*", new[] { 1.6f, 2f, 0f, 0.5f } },
      { "Staves.BraceSprite", new[] { 1f, 4f, 0.5f, 0.5f } },
      { "Staves.*", new[] { 1f, 0.5f, 0f, 0.5f } },
      { "MetronomeNotes.*", new[] { 1f, 2.5f, 0f, 0.3f } },
      { "Articulations.*", new[] { 1f, 0.6f, 0.5f, 0.5f } },
      { "Ornaments.*", new[] { 1.5f, 0.8f, 0.5f, 0.5f } },
      { "Octaves.*", new[] { 1.5f, 1f, 0f, 0.5f } },
      { "Pedals.*", new[] { 2f, 1f, 0f, 0.5f } },
      { "Symbols.*", new[] { 0.6f, 1.5f, 0.5f, 0.5f } },
      { "Notations.*", new[] { 1f, 1f, 0.5f, 0.5f } },
      { "Notations.ArpeggiatoSprite", new[] { 0.5f, 0.6f, 0.5f, 0.5f } },
      { "Notations.ArpeggiatoUpSprite", new[] { 0.5f, 0.8f, 0.5f, 0.5f } },
      { "Notations.ArpeggiatoDownSprite", new[] { 0.5f, 0.8f, 0.5f, 0.5f } },
    };

    private static readonly float[] DefaultSize = { 1f, 1f, 0.5f, 0.5f };

    /// <summary>
    /// The placeholder MusicFont: every sprite and vector font of it set, the engraving defaults
    /// of a common music font, black on white.
    /// </summary>
    public static MusicFont CreateMusicFont()
    {
      var texture = new Texture2D(256, 256);
      var font = ScriptableObject.CreateInstance<MusicFont>();
      font.name = "Placeholder MusicFont";
      font.SpaceHeight = SpaceHeight;
      font.Color = new Color32(0, 0, 0, 255);
      font.PaperColor = new Color32(255, 255, 255, 255);

      // Text glyphs are three spaces high before scaling; accidentals and time digits are drawn
      // at scale 1, so theirs have the size of the symbol.
      var text = CreateVectorFont(texture, SpaceHeight * 3f);
      var fonts = new Dictionary<string, VectorFont>
      {
        { "Accidentals", CreateVectorFont(texture, SpaceHeight * 2.8f) },
        { "TimeSignature", CreateVectorFont(texture, SpaceHeight * 2f) },
      };

      foreach (var field in typeof(MusicFont).GetFields(BindingFlags.Public | BindingFlags.Instance))
      {
        if (field.FieldType == typeof(Sprite))
          field.SetValue(font, CreateSprite(texture, field.Name, field.Name));
        else if (field.FieldType == typeof(VectorFont))
          field.SetValue(font, text);
        else if (field.FieldType.IsValueType && field.FieldType.DeclaringType == typeof(MusicFont))
        {
          // The data structs are copied out, filled and written back.
          var data = field.GetValue(font);
          foreach (var inner in field.FieldType.GetFields(BindingFlags.Public | BindingFlags.Instance))
          {
            if (inner.FieldType == typeof(Sprite))
              inner.SetValue(data, CreateSprite(texture, field.Name + "." + inner.Name, field.Name + ".*"));
            else if (inner.FieldType == typeof(VectorFont))
              inner.SetValue(data, fonts.TryGetValue(field.Name, out var own) ? own : text);
          }
          field.SetValue(font, data);
        }
      }

      font.EngravingDefaults = new MusicFont.EngravingDefaultsData
      {
        StaffLineThickness = 0.13f,
        StemThickness = 0.12f,
        BeamThickness = 0.5f,
        BeamSpacing = 0.25f,
        LegerLineThickness = 0.16f,
        LegerLineExtension = 0.4f,
        SlurEndpointThickness = 0.1f,
        SlurMidpointThickness = 0.22f,
        TieEndpointThickness = 0.1f,
        TieMidpointThickness = 0.22f,
        ThinBarlineThickness = 0.16f,
        ThickBarlineThickness = 0.5f,
        DashedBarlineThickness = 0.16f,
        DashedBarlineDashLength = 0.5f,
        DashedBarlineGapLength = 0.25f,
        BarlineSeparation = 0.4f,
        RepeatBarlineDotSeparation = 0.16f,
        BracketThickness = 0.5f,
        SubBracketThickness = 0.16f,
        HairpinThickness = 0.16f,
        OctaveLineThickness = 0.16f,
        PedalLineThickness = 0.16f,
        RepeatEndingLineThickness = 0.16f,
        ArrowShaftThickness = 0.16f,
        LyricLineThickness = 0.16f,
        TextEnclosureThickness = 0.16f,
        TupletBracketThickness = 0.16f,
      };

      return font;
    }

    /// <summary>
    /// A font of blank glyphs glyphHeight high for printable ASCII, Latin-1 and the few symbols
    /// the score writes (♯ ♭ Ψ Π and dashes): each glyph is half its height wide (a space a quarter)
    /// with its baseline a fifth of the way up, and advances by its own width.
    /// </summary>
    public static VectorFont CreateVectorFont(Texture2D texture, float glyphHeight)
    {
      var characters = new List<char>();
      for (var c = ' '; c <= '~'; c++) characters.Add(c);
      for (var c = '\u00a0'; c <= '\u00ff'; c++) characters.Add(c);
      characters.AddRange("♯♭ΨΠ‿–—‘’“”…");

      var glyph = Sprite.Create(texture, new Rect(0, 0, glyphHeight * 0.5f, glyphHeight), new Vector2(0f, 0.2f));
      var space = Sprite.Create(texture, new Rect(0, 0, glyphHeight * 0.25f, glyphHeight), new Vector2(0f, 0.2f));
      glyph.name = "glyph";
      space.name = "space";

      var entries = new List<VectorFont.Entry>();
      foreach (var c in characters)
        entries.Add(new VectorFont.Entry { Character = c, Sprite = c == ' ' || c == '\u00a0' ? space : glyph, Advance = 1f });

      var font = ScriptableObject.CreateInstance<VectorFont>();
      font.name = "Placeholder VectorFont";
      font.entries = entries.ToArray();
      font.kerns = new VectorFont.Kern[0];
      // Outside Unity nothing deserializes the asset, so the caches are filled here.
      font.OnAfterDeserialize();
      return font;
    }

    private static Sprite CreateSprite(Texture2D texture, string key, string groupKey)
    {
      if (!Sizes.TryGetValue(key, out var size) && !Sizes.TryGetValue(groupKey, out size))
        size = DefaultSize;

      var sprite = Sprite.Create(texture, new Rect(0, 0, size[0] * SpaceHeight, size[1] * SpaceHeight), new Vector2(size[2], size[3]));
      sprite.name = key;
      return sprite;
    }
  }
}
