/*
 * Tests vector drawing against the engine. A canvas turns lines, sprites, text and Bézier strokes
 * into one mesh once it is invalidated and a frame runs. The tests also cover a font that measures
 * with kerning and inherited glyphs, groups that fit and left-align nested items, and the Bézier
 * position, normal and collision helpers. All sprites are cut from one 32x32 texture, so UVs are
 * fractions of 32. The constructor resets the engine so each test starts clean, and the "Engine"
 * collection stops these tests from running in parallel with others that share the engine.
 */
using System.Linq;
using Component_Vector;
using UnityEngine;
using UnityEngine.Runtime;
using Xunit;

[Collection("Engine")]
public class VectorTests
{
  private readonly Texture2D texture = new Texture2D(32, 32);
  private readonly Sprite white;
  private readonly Sprite glyphA;
  private readonly Sprite glyphB;
  private readonly Sprite note;

  public VectorTests()
  {
    Engine.Reset();
    white = Sprite.Create(texture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
    glyphA = Sprite.Create(texture, new Rect(16, 0, 8, 16), new Vector2(0.25f, 0.25f));
    glyphB = Sprite.Create(texture, new Rect(0, 16, 10, 10), new Vector2(0.5f, 0.5f));
    note = Sprite.Create(texture, new Rect(0, 16, 8, 8), new Vector2(0.5f, 0.5f));
  }

  /// <summary>
  /// The child font defines A, B and space with two kerning pairs, over a parent that also defines
  /// B with advance 2. The child's B has advance 0, and the measuring test expects B's width to
  /// come from the parent. OnAfterDeserialize is called by hand because these instances never pass
  /// through deserialization.
  /// </summary>
  private VectorFont Font()
  {
    var parent = ScriptableObject.CreateInstance<VectorFont>();
    parent.entries = new[] { new VectorFont.Entry { Character = 'B', Sprite = glyphB, Advance = 2f } };
    parent.kerns = new VectorFont.Kern[0];
    parent.OnAfterDeserialize();

    var font = ScriptableObject.CreateInstance<VectorFont>();
    font.inherits = parent;
    font.entries = new[]
    {
      new VectorFont.Entry { Character = 'A', Sprite = glyphA, Advance = 1.5f },
      new VectorFont.Entry { Character = 'B', Sprite = glyphB, Advance = 0f },
      new VectorFont.Entry { Character = ' ', Sprite = glyphA, Advance = 0.5f },
    };
    font.kerns = new[]
    {
      new VectorFont.Kern { From = 'A', To = 'B', Amount = -0.25f },
      new VectorFont.Kern { From = 'A', To = 'A', Amount = -0.25f },
    };
    font.OnAfterDeserialize();
    return font;
  }

  [Fact]
  public void CanvasRebuildWritesTheItemsVertices()
  {
    var go = new GameObject("Score", typeof(VectorCanvas));
    var rect = (RectTransform)go.transform;
    rect.sizeDelta = new Vector2(200, 100); // centred pivot: rect (-100, -50, 200, 100)
    var canvas = go.GetComponent<VectorCanvas>();
    canvas.Initialize(white, new Color32(255, 0, 0, 255));

    canvas.Add(VectorLine.Horizontal(new Vector2(10, 20), new Vector2(60, 20), 4));
    canvas.Add(new VectorSprite(note, new Vector2(100, 50)) { Color = new Color32(0, 0, 255, 255) });
    canvas.Add(new VectorText(Font(), "AA") { Position = new Vector2(20, 70) });
    canvas.Add(new VectorBezier(new Vector2(0, 90), new Vector2(33, 90), new Vector2(66, 90), new Vector2(100, 90), 2));
    canvas.Invalidate();
    Engine.Frame();

    var mesh = go.GetComponent<CanvasRenderer>().GetMesh();
    var v = mesh.vertices;
    // 50 vertices: 4 for the line, 4 for the sprite, 8 for two glyphs and 34 for the Bézier's 17
    // point pairs. 120 indices: four quads at 6 each (24), plus 16 curve segments at 2 triangles
    // of 3 (96).
    Assert.Equal(4 + 4 + 8 + 34, v.Length);
    Assert.Equal(120, mesh.triangles.Length);

    // Line: item y grows down from the top edge (y = 50).
    Assert.Equal(new Vector3(-90, 32), v[0]);
    // Traced for the line: x is 10 − 100 = −90 at the start and 60 − 100 = −40 at the end. y is 50
    // − 20 = 30, so the edges sit at 30 ± 2 (half the thickness 4), giving 32 and 28.
    Assert.Equal(new Vector3(-40, 28), v[2]);
    Assert.Equal(new Color32(255, 0, 0, 255), mesh.colors32[0]);

    // Sprite centred on the rect centre, its own colour, UVs of its texture area (top edge gets the top UV).
    Assert.Equal(new Vector3(-4, 4), v[4]);
    // The sprite at (100, 50) maps to the rect centre (0, 0); the 8x8 rect gives corners at ±4.
    Assert.Equal(new Vector3(4, -4), v[6]);
    Assert.Equal(new Color32(0, 0, 255, 255), mesh.colors32[4]);
    // The note's texture rect (0, 16, 8, 8) spans u 0 to 8/32 = 0.25 and v 16/32 = 0.5 to 24/32 =
    // 0.75, so the top-left vertex gets (0, 0.75) and the bottom-right gets (0.25, 0.5).
    Assert.Equal(new Vector2(0, 0.75f), mesh.uv[4]);
    Assert.Equal(new Vector2(0.25f, 0.5f), mesh.uv[6]);

    // Text: second glyph starts one advance (1.5 * 8) plus the A-A kerning (-0.25 * 8) after the first.
    Assert.Equal(new Vector3(-82, -8), v[8]);
    // Text origin (20, 70) maps to (−80, −20). Glyph A is 8x16 with pivot (0.25, 0.25), so its
    // top-left is 2 left and 12 up: (−82, −8). The next glyph moves by 12 − 2 = 10, to x −72.
    Assert.Equal(new Vector3(-72, -8), v[12]);

    // Bezier: 17 points, each a pair one half-thickness either side of the curve; its triangles index after the earlier items.
    Assert.Equal(new Vector3(-100, -41), v[16]);
    // The curve at y 90 maps to −40 with half-thickness 1, so the pairs are −41 and −39. The last
    // pair (v[48]) sits at x 100 − 100 = 0. Index 24 is the first curve index and points at vertex
    // 16, right after the quads.
    Assert.Equal(new Vector3(-100, -39), v[17]);
    Assert.Equal(new Vector3(0, -41), v[48]);
    Assert.Equal(16, mesh.triangles.Skip(24).First());
  }

  [Fact]
  public void FontMeasuresAdvancesKerningAndInheritedGlyphs()
  {
    var font = Font();

    font.MeasureText("AB Z A", 1f, out var width, out var height, out var offsetY);

    // A: 1.5*8 - 0.25*8 (kerning A-B); B: inherited advance 2*10; spaces: 0.5*8 each; Z: no glyph; A: 1.5*8.
    Assert.Equal(10f + 20f + 4f + 4f + 12f, width, 3);
    Assert.Equal(17f, height, 3); // from A's bottom (-12) to B's top (5)
    Assert.Equal(12f, offsetY, 3);
    // The single-result overload scales linearly with its size argument.
    Assert.Equal(2 * font.MeasureText("AA"), font.MeasureText("AA", 2f), 3);
  }

  [Fact]
  public void GroupFitsNestedItemsAndAlignsLeft()
  {
    var inner = new VectorGroup();
    inner.Items.Add(new VectorSprite(note, new Vector2(50, 0), new Vector2(10, 20), new Vector2(0.5f, 1f)));
    var group = new VectorGroup();
    group.Items.Add(VectorLine.Horizontal(new Vector2(-10, 5), new Vector2(30, 5), 2));
    group.Items.Add(inner);

    // Bounds run from x −10 (line start) to 55 (sprite centre 50 + 5) and from y −20 (sprite with
    // its pivot at the bottom) to 6 (line y 5 + 1). That gives Size (65, 26) and an Offset of (10,
    // 20), the negated minimum; the inner sprite's left edge is 45.
    group.SizeToFit();

    Assert.Equal(new Vector2(10, 20), group.Offset);
    Assert.Equal(new Vector2(65, 26), group.Size);
    Assert.Equal(45f, inner.Left);

    // AlignLeft shifts items so the left bound becomes 0. The line start moves by +10, from (−10,
    // 5) to (0, 5), and the width stays 65.
    group.AlignLeft();
    group.SizeToFit();

    Assert.Equal(0f, group.Left);
    Assert.Equal(65f, group.Right);
    Assert.Equal(new Vector2(0, 5), ((VectorLine)group.Items[0]).Start);
  }

  [Fact]
  public void BezierPositionAndNormal()
  {
    Vector2 p0 = new Vector2(0, 0), p1 = new Vector2(0, 10), p2 = new Vector2(10, 10), p3 = new Vector2(10, 0);

    // For a cubic at t = 0.5 the point is (p0 + 3p1 + 3p2 + p3) / 8: x = (0 + 0 + 30 + 10) / 8 = 5
    // and y = (0 + 30 + 30 + 0) / 8 = 7.5.
    Assert.Equal(new Vector2(5, 7.5f), BezierHelper.Position(p0, p1, p2, p3, 0.5f));
    Assert.Equal(p3, BezierHelper.Position(p0, p1, p2, p3, 1f));
    // The expected normals are the unit tangent turned a quarter-turn counter-clockwise. At t = 0
    // the tangent (0, 1) gives (−1, 0); at t = 0.5 the tangent (1, 0) gives (0, 1).
    Assert.Equal(new Vector2(-1, 0), BezierHelper.Normal(p0, p1, p2, p3, 0f));
    Assert.Equal(new Vector2(0, 1), BezierHelper.Normal(p0, p1, p2, p3, 0.5f));
  }

  [Fact]
  public void BezierCollisionClearsThePointsAboveOrBelow()
  {
    var start = new Vector2(0, 0);
    var end = new Vector2(10, 4);
    // Both ends move by the same amount, so the segment keeps its slope. Direction 1 pushes it
    // toward negative y, past the points at y 10 and 12. Direction −1 pushes it toward positive y.
    BezierHelper.Collision(ref start, ref end, new[] { new Vector2(5, 10), new Vector2(6, 12) }, 1);
    Assert.Equal(new Vector2(0, -10), start);
    Assert.Equal(new Vector2(10, -6), end);

    start = new Vector2(0, 0);
    end = new Vector2(10, -4);
    BezierHelper.Collision(ref start, ref end, new[] { new Vector2(5, 0) }, -1);
    Assert.Equal(new Vector2(0, 20), start);
    Assert.Equal(new Vector2(10, 16), end);

    // Points already cleared: nothing moves.
    start = new Vector2(0, -30);
    end = new Vector2(10, -30);
    BezierHelper.Collision(ref start, ref end, new[] { new Vector2(5, 0) }, 1);
    Assert.Equal(new Vector2(0, -30), start);
  }
}
