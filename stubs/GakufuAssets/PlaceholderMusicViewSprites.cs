// Stand-in for the sprite sets on the music view's prefab (ScoreSprites and TabSprites of part 009): the blank sprites of the placeholder MusicFont, in the slots the measures read.
using Component_Gakufu;
using Component_MusicView.Viewer;
using UnityEngine;

namespace GakufuAssets
{
  /// <summary>
  /// Fills the music view's sprite sets from a (placeholder) MusicFont. The font's glyphs are 32
  /// units a staff space and the measures draw them at half size on a 15-unit staff space, so
  /// they take about the room real glyphs would.
  /// </summary>
  public static class PlaceholderMusicViewSprites
  {
    /// <summary>Frets the tab draws a number for: 0 to 24.</summary>
    public const int FretNumbers = 25;

    public static void Fill(ScoreSprites sprites, MusicFont font)
    {
      var accidentals = font.Accidentals;
      var rests = font.Rests;
      var flags = font.Flags;

      // Indexed by accidental + 2: double flat, flat, natural, sharp, double sharp.
      sprites.Accidentals = new[] { accidentals.FlatSprite, accidentals.FlatSprite, accidentals.NaturalSprite, accidentals.SharpSprite, accidentals.SharpSprite };
      sprites.Blank = font.WhiteSprite;
      sprites.Clefs = new[] { font.Clefs.TrebleClefSprite, font.Clefs.BassClefSprite };
      sprites.Dot = font.Dots.AugmentationSprite;
      sprites.Flags = new[] { flags._8thUpSprite, flags._16thUpSprite, flags._32ndUpSprite };
      sprites.Line = font.AntiAliasLineSprite;
      sprites.LineSmall = font.AntiAliasLineSprite;
      sprites.NoteHeads = new[] { font.Noteheads.WholeSprite, font.Noteheads.HalfSprite, font.Noteheads.BlackSprite };
      sprites.Octave = font.Clefs.EightSprite;
      sprites.Rests = Rests(rests);
      sprites.Triplet = font.Tuplets.Font.GetSprite('3');
    }

    public static void Fill(TabSprites sprites, MusicFont font)
    {
      var notes = font.MetronomeNotes;

      sprites.Blank = font.WhiteSprite;
      sprites.Dot = font.Dots.AugmentationSprite;
      // Whole down to 32nd, as the rests.
      sprites.Notes = new[] { notes.WholeSprite, notes.HalfUpSprite, notes.QuarterUpSprite, notes._8thUpSprite, notes._16thUpSprite, notes._32ndUpSprite };
      sprites.Rests = Rests(font.Rests);
      sprites.Triplet = font.Tuplets.Font.GetSprite('3');
      sprites.Numbers = new Sprite[FretNumbers];
      for (var fret = 0; fret < FretNumbers; fret++)
        sprites.Numbers[fret] = font.TextFont.GetSprite((char)('0' + fret % 10));
    }

    private static Sprite[] Rests(MusicFont.RestsData rests)
    {
      return new[] { rests.WholeSprite, rests.HalfSprite, rests.QuarterSprite, rests._8thSprite, rests._16thSprite, rests._32ndSprite };
    }
  }
}
