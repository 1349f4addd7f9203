// Stand-in for UnityEngine.UI.Text, TextGenerator and TextGenerationSettings: a label that keeps its text and font settings; no glyphs
// are drawn, and sizes come from an estimate of the glyph widths at the font size (TextGenerator.GetPreferredWidth/Height).
using System;
using System.Text.RegularExpressions;

namespace UnityEngine.UI
{
  public class Text : MaskableGraphic, ILayoutElement
  {
    [SerializeField] private string m_Text = "";
    [SerializeField] private int m_FontSize = 14;
    [SerializeField] private FontStyle m_FontStyle = FontStyle.Normal;
    [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;

    protected Text()
    {
      useLegacyMeshGeneration = false;
    }

    /// <summary>The label's text; null is kept as "".</summary>
    public virtual string text
    {
      get => m_Text;
      set
      {
        value = value ?? "";
        if (m_Text == value) return;
        m_Text = value;
        SetVerticesDirty();
        SetLayoutDirty();
      }
    }
    public FontStyle fontStyle { get => m_FontStyle; set { if (m_FontStyle == value) return; m_FontStyle = value; SetVerticesDirty(); SetLayoutDirty(); } }
    public TextAnchor alignment { get => m_Alignment; set { if (m_Alignment == value) return; m_Alignment = value; SetVerticesDirty(); } }

    /// <summary>Canvas pixels per UI unit (the canvas scale factor).</summary>
    public float pixelsPerUnit
    {
      get
      {
        var c = canvas;
        return c != null ? c.scaleFactor : 1f;
      }
    }

    /// <summary>
    /// lineSpacing, richText and both overflow modes are fixed in this stub. Unity's Text takes
    /// them from its font data settings (line spacing, rich text, horizontal and vertical
    /// overflow).
    /// </summary>
    public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings
    {
      generationExtents = extents,
      fontSize = m_FontSize,
      fontStyle = m_FontStyle,
      textAnchor = m_Alignment,
      lineSpacing = 1f,
      richText = true,
      color = color,
      scaleFactor = pixelsPerUnit,
      horizontalOverflow = HorizontalWrapMode.Wrap,
      verticalOverflow = VerticalWrapMode.Truncate,
      pivot = rectTransform != null ? rectTransform.pivot : new Vector2(0.5f, 0.5f),
    };

    // ---- ILayoutElement ----

    public virtual void CalculateLayoutInputHorizontal() { }
    public virtual void CalculateLayoutInputVertical() { }

    public virtual float minWidth => 0f;

    /// <summary>
    /// Unity's Text divides the generator's preferred sizes by pixelsPerUnit; this stub does not,
    /// and its TextGenerator ignores scaleFactor. So here preferredWidth and preferredHeight don't
    /// change with the canvas scale.
    /// </summary>
    public virtual float preferredWidth => new TextGenerator().GetPreferredWidth(m_Text, GetGenerationSettings(Vector2.zero));

    public virtual float flexibleWidth => -1f;

    public virtual float minHeight => 0f;

    public virtual float preferredHeight
    {
      get
      {
        var width = rectTransform != null ? rectTransform.rect.width : 0f;
        return new TextGenerator().GetPreferredHeight(m_Text, GetGenerationSettings(new Vector2(width, 0f)));
      }
    }

    public virtual float flexibleHeight => -1f;

    public virtual int layoutPriority => 0;

    /// <summary>No glyph geometry: the stand-in draws no text.</summary>
    protected override void OnPopulateMesh(VertexHelper toFill) => toFill.Clear();
  }

  public struct TextGenerationSettings
  {
    public Color color;
    public int fontSize;
    public float lineSpacing;
    public bool richText;
    public float scaleFactor;
    public FontStyle fontStyle;
    public TextAnchor textAnchor;
    public VerticalWrapMode verticalOverflow;
    public HorizontalWrapMode horizontalOverflow;
    public Vector2 generationExtents;
    public Vector2 pivot;
  }

  /// <summary>Estimates text sizes from the font size: each glyph has a width in ems by its kind (narrow, space, wide, other).</summary>
  public sealed class TextGenerator
  {
    private static readonly Regex Tags = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);

    public float GetPreferredWidth(string str, TextGenerationSettings settings)
    {
      var widest = 0f;
      foreach (var line in Lines(str, settings)) widest = Math.Max(widest, LineWidth(line, settings));
      return widest;
    }

    public float GetPreferredHeight(string str, TextGenerationSettings settings)
    {
      var lineCount = 0;
      foreach (var line in Lines(str, settings))
      {
        lineCount++;
        if (settings.horizontalOverflow == HorizontalWrapMode.Wrap && settings.generationExtents.x > 0f)
          lineCount += Mathf.Max(0, Mathf.CeilToInt(LineWidth(line, settings) / settings.generationExtents.x) - 1);
      }
      return lineCount * LineHeight(settings);
    }

    private static string[] Lines(string str, TextGenerationSettings settings)
    {
      str = str ?? "";
      if (settings.richText) str = Tags.Replace(str, "");
      return str.Split('\n');
    }

    private static float LineHeight(TextGenerationSettings settings) => FontSize(settings) * 1.15f * (settings.lineSpacing == 0f ? 1f : settings.lineSpacing);

    private static float FontSize(TextGenerationSettings settings) => settings.fontSize > 0 ? settings.fontSize : 14;

    private static float LineWidth(string line, TextGenerationSettings settings)
    {
      var ems = 0f;
      foreach (var ch in line) ems += GlyphWidth(ch);
      var bold = settings.fontStyle == FontStyle.Bold || settings.fontStyle == FontStyle.BoldAndItalic;
      return ems * FontSize(settings) * (bold ? 1.08f : 1f);
    }

    private static float GlyphWidth(char ch)
    {
      if (ch == ' ') return 0.28f;
      if (ch == '\t') return 1.12f;
      if ("iljI.,;:'!|".IndexOf(ch) >= 0) return 0.28f;
      if ("mwMW@".IndexOf(ch) >= 0) return 0.85f;
      if (char.IsUpper(ch) || char.IsDigit(ch)) return 0.62f;
      if (ch > 0x2E80) return 1f;
      return 0.52f;
    }
  }
}
