/*
 * Tests for song package validation, MIDI tweaking, key signature naming, the file dialog save job
 * and artwork resizing. CompletePackage builds a package that passes validation, and each
 * validator test breaks one part of it and checks the single result that follows. The MIDI tests
 * build files with NAudio, export them, run them through MidiTweaker and read the saved bytes
 * back. The second class works against static engine state, so it resets that state around every
 * test and runs in the "Engine" collection, which xUnit does not run in parallel with other
 * collections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calrero.Data;
using Component_DorderiaEditor;
using Component_FileDialog;
using Component_MnkEditor;
using Component_SongPlayer;
using Mnk.SongPackage;
using NAudio.Midi;
using UnityEngine;
using UnityEngine.Runtime;
using Xunit;
using KeySignature = Component_DorderiaEditor.KeySignature;

namespace Tests
{
  public class EditorLogicTests
  {
    /// <summary>
    /// Two score parts, so assignments to parts 1 and 2 are in range and part 3 is not.
    /// </summary>
    private const string TwoPartScore =
      "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
      "<!DOCTYPE score-partwise PUBLIC \"-//Recordare//DTD MusicXML 3.0 Partwise//EN\" \"http://www.musicxml.org/dtds/partwise.dtd\">\n" +
      "<score-partwise version=\"3.0\"><part-list>" +
      "<score-part id=\"P1\"><part-name>Voice</part-name></score-part>" +
      "<score-part id=\"P2\"><part-name>Guitar</part-name></score-part>" +
      "</part-list><part id=\"P1\"/><part id=\"P2\"/></score-partwise>";

    // A one-track MIDI file: 4/4, 120 BPM, one middle C on channel 1.
    private static readonly byte[] OneNoteMidi =
    {
      0x4d, 0x54, 0x68, 0x64, 0, 0, 0, 6, 0, 0, 0, 1, 0x01, 0xe0,
      0x4d, 0x54, 0x72, 0x6b, 0, 0, 0, 0x1c,
      0, 0xff, 0x51, 3, 0x07, 0xa1, 0x20,
      0, 0xff, 0x58, 4, 4, 2, 24, 8,
      0, 0x90, 60, 100,
      0x83, 0x60, 0x80, 60, 64,
      0, 0xff, 0x2f, 0
    };

    private static SongPackageValidatorConfig Config(bool artworkMandatory)
    {
      var config = new SongPackageValidatorConfig();
      config.Initialize();
      config.IsArtworkMandatory = artworkMandatory;
      return config;
    }

    /// <summary>
    /// Fills every field a new package is reported as lacking, adds notation channel 1 and assigns
    /// it to both score parts. Each call returns a fresh package, so tests can change it freely.
    /// </summary>
    private static SongPackage CompletePackage()
    {
      var package = SongPackage.Create();
      package.MetaData.SongName = "Tum Hi Ho";
      package.MetaData.MusicDirector = "Mithoon";
      package.CoverBytes = new byte[] { 0xff, 0xd8, 0xff, 0xd9 };
      package.MidiBytes = OneNoteMidi;
      package.SongData.ChannelsAdd(new SongData.Channel(1, "Guitar"));
      package.MusicXmlText = TwoPartScore;
      package.SongData.AddMusicXmlAssignment(1, 2, true);
      package.SongData.AddMusicXmlAssignment(1, 1, false);
      return package;
    }

    [Fact]
    public void ValidatorPassesACompletePackage()
    {
      // Even with artwork mandatory, the complete package yields no results at all.
      var results = SongPackageValidator.Validate(CompletePackage(), Config(true), out var isValid);

      Assert.True(isValid);
      Assert.Empty(results);
    }

    [Fact]
    public void ValidatorListsWhatANewPackageLacks()
    {
      var package = SongPackage.Create();

      var results = SongPackageValidator.Validate(package, Config(false), out var isValid);

      Assert.False(isValid);
      // Assert.Equal compares the sequence in order, so this also fixes the report order and shows
      // that no Notation or MusicXML entry is raised for an empty package.
      Assert.Equal(new[] { "Song name", "Music director", "Artwork", "MIDI" }, results.Select(r => r.Title));
      Assert.Equal(ValidationLevel.Warning, results.Single(r => r.Title == "Artwork").Level);
      // The overload without the out parameter returns only the validity.
      Assert.False(SongPackageValidator.Validate(package, Config(false)));
    }

    [Fact]
    public void MandatoryArtworkMissingMakesThePackageInvalid()
    {
      var package = CompletePackage();
      package.CoverBytes = null;

      // With optional artwork the missing cover leaves the package valid; making artwork mandatory
      // turns the same gap into a failure.
      Assert.True(SongPackageValidator.Validate(package, Config(false)));
      Assert.False(SongPackageValidator.Validate(package, Config(true)));
    }

    [Fact]
    public void MidiWithoutNotationChannelsIsInvalid()
    {
      var package = CompletePackage();
      package.SongData.ChannelsRemoveAll(c => true);

      var results = SongPackageValidator.Validate(package, Config(true), out var isValid);

      Assert.False(isValid);
      Assert.Equal("Notation", results.Single().Title);
    }

    [Fact]
    public void UnreadableMidiIsInvalid()
    {
      var package = CompletePackage();
      package.MidiBytes = OneNoteMidi.Take(20).ToArray();

      var results = SongPackageValidator.Validate(package, Config(true), out var isValid);

      Assert.False(isValid);
      Assert.StartsWith("The MIDI file could not be read", results.Single().Content);
    }

    [Fact]
    public void MusicXmlAssignmentBeyondTheScorePartsIsInvalid()
    {
      var package = CompletePackage();
      package.SongData.AddMusicXmlAssignment(1, 3, false);

      var results = SongPackageValidator.Validate(package, Config(true), out var isValid);

      Assert.False(isValid);
      Assert.Contains("part 3", results.Single(r => r.Title == "MusicXML").Content);
    }

    [Fact]
    public void MusicXmlAssignmentWithoutAScoreIsInvalid()
    {
      var package = CompletePackage();
      package.MusicXmlText = null;

      Assert.False(SongPackageValidator.Validate(package, Config(true)));
    }

    [Fact]
    public void UnreadableMusicXmlIsInvalid()
    {
      var package = CompletePackage();
      package.MusicXmlText = "<score-partwise><part-list>";

      var results = SongPackageValidator.Validate(package, Config(true), out var isValid);

      Assert.False(isValid);
      Assert.StartsWith("The MusicXML file could not be read", results.Single().Content);
    }

    /// <summary>
    /// NAudio's export expects each track to end with an end-of-track event, placed here at the
    /// last event's time, or at 0 for an empty track.
    /// </summary>
    private static byte[] Export(MidiEventCollection events)
    {
      foreach (var track in events)
        track.Add(new MetaEvent(MetaEventType.EndTrack, 0, track.Count == 0 ? 0 : track[track.Count - 1].AbsoluteTime));
      using (var stream = new MemoryStream())
      {
        NAudio.Midi.MidiFile.Export(stream, events);
        return stream.ToArray();
      }
    }

    /// <summary>
    /// The stream is disposed as soon as the constructor returns, so the tweaker afterwards works
    /// only with what it read during construction.
    /// </summary>
    private static MidiTweaker Tweaker(byte[] bytes)
    {
      using (var stream = new MemoryStream(bytes))
        return new MidiTweaker(stream);
    }

    private static MidiEventCollection Read(byte[] bytes)
    {
      using (var stream = new MemoryStream(bytes))
        return new NAudio.Midi.MidiFile(stream, false).Events;
    }

    /// <summary>
    /// The note lasts 240 ticks, and its off event is added explicitly because adding the on event
    /// alone puts nothing else in the track.
    /// </summary>
    private static void AddNote(IList<MidiEvent> track, int channel, int note, long time)
    {
      var on = new NoteOnEvent(time, channel, note, 100, 240);
      track.Add(on);
      track.Add(on.OffEvent);
    }

    [Fact]
    public void MidiTweakerAddsWhatTheFileLacks()
    {
      // Format 1 at 480 ticks per quarter note: track 0 stays empty and track 1 holds one note on
      // channel 3, with no tempo, meter, key or program events.
      var events = new MidiEventCollection(1, 480);
      events.AddTrack();
      AddNote(events.AddTrack(), 3, 60, 0);
      var tweaker = Tweaker(Export(events));
      tweaker.GetTimeSignature(out var numerator, out var denominator);
      tweaker.GetKeySignature(out var sharpsFlats, out var majorMinor);
      // Missing values are reported as 120 BPM, 4/4 and 0 sharps/flats in major.
      Assert.Equal((120, 4, 4, 0, 0), (tweaker.GetTempo(), numerator, denominator, sharpsFlats, majorMinor));

      tweaker.SetTempo(75);
      tweaker.SetTimeSignature(2, 2);
      tweaker.SetKeySignature(1, 0);
      tweaker.ChangeProgram(3, 19);

      var song = Song.FromData(tweaker.Save(), null);
      Assert.Equal(75, song.TempoAtStart);
      Assert.Equal(19, song.GetFirstProgramInChannel(3).Program);
      var read = Read(tweaker.Save());
      // The program change lands in the note's own track at time 0.
      Assert.Equal(0, read[1].OfType<PatchChangeEvent>().Single().AbsoluteTime);
      // Time and key signatures are written into track 0, one of each.
      Assert.Equal("2/2", read[0].OfType<TimeSignatureEvent>().Single().TimeSignature);
      Assert.Equal("G major", KeySignature.GetName(read[0].OfType<KeySignatureEvent>().Single().SharpsFlats, 0));
    }

    [Fact]
    public void KeySignatureTableNamesEveryKeyOnce()
    {
      // Names, SharpsFlats and MajorMinor are parallel arrays, so each index must name itself when
      // looked up again.
      for (var i = 0; i < KeySignature.Names.Length; i++)
        Assert.Equal(KeySignature.Names[i], KeySignature.GetName(KeySignature.SharpsFlats[i], KeySignature.MajorMinor[i]));

      // Key signatures run from 7 flats to 7 sharps, 15 values, each major or minor: 15 × 2 = 30.
      Assert.Equal(30, KeySignature.Names.Distinct().Count());
      Assert.Equal("C major", KeySignature.Names[0]);
      // A mode byte of 255 still yields a minor key name.
      Assert.Equal("Eb minor", KeySignature.GetName(-6, 255));
      // Eight sharps is outside the table, and GetName returns null instead of throwing.
      Assert.Null(KeySignature.GetName(8, 0));
    }
  }

  // The engine (input driver, file dialogs) and MnkEditorFileDialog's blocker hook are static.
  [Collection("Engine")]
  public class EditorFileDialogJobTests : IDisposable
  {
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own temporary folder.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "editor-dialog-" + Guid.NewGuid().ToString("N"));

    public EditorFileDialogJobTests()
    {
      Engine.Reset();
      Directory.CreateDirectory(dir);
    }

    public void Dispose()
    {
      // The hook is static, so it is cleared before the engine reset and the recursive folder
      // delete.
      MnkEditorFileDialog.ChangeBlockerState = null;
      Engine.Reset();
      Directory.Delete(dir, true);
    }

    [Fact]
    public void SaveRecordingCopiesToTheChosenFile()
    {
      var source = Path.Combine(dir, "take 1.wav");
      File.WriteAllBytes(source, new byte[] { 1, 2, 3 });
      var blocker = new List<bool>();
      MnkEditorFileDialog.ChangeBlockerState = blocker.Add;

      // The dialog opens and returns at once, and the blocker is switched on while it waits for
      // input.
      ShareHelper.SaveRecording(source);
      Assert.Equal(new[] { true }, blocker);
      // The path has no extension; the copy lands at keep.wav, then the blocker goes off and no
      // line is awaited.
      InputDriver.Execute(Path.Combine(dir, "keep"));

      Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(dir, "keep.wav")));
      Assert.Equal(new[] { true, false }, blocker);
      Assert.False(InputDriver.IsAwaitingLine);
    }

    [Fact]
    public void CancelledSaveRecordingCopiesNothing()
    {
      var source = Path.Combine(dir, "take.wav");
      File.WriteAllBytes(source, new byte[] { 1 });

      ShareHelper.SaveRecording(source);
      // An empty line cancels the dialog, so the folder still holds only the source file.
      InputDriver.Execute("");

      Assert.Equal(new[] { source }, Directory.GetFiles(dir));
    }

    [Fact]
    public void ArtworkIsLetterboxedInto256By256()
    {
      // An opaque white 200x100 image, wider than it is tall.
      var wide = new Texture2D(200, 100, TextureFormat.RGBA32, false);
      var white = new Color32[200 * 100];
      for (var i = 0; i < white.Length; i++)
        white[i] = new Color32(255, 255, 255, 255);
      wide.SetPixels32(white);

      var cover = new Texture2D(0, 0);
      // The resized bytes must decode, and LoadImage sizes the empty texture from them.
      Assert.True(cover.LoadImage(TextureResizer.ResizeData(wide.EncodeToPNG(), 256, 256, 95)));

      Assert.Equal((256, 256), (cover.width, cover.height));
      // 200x100 fits as 256x128, with bars of 64 rows above and below.
      Assert.True(cover.GetPixel(128, 10).r < 0.1f);
      // Scaling by 256/200 = 1.28 gives 256x128, which puts the image on rows 64 to 191; row 128
      // is white, while rows 10 and 245 fall in the dark bars.
      Assert.True(cover.GetPixel(128, 128).r > 0.9f);
      Assert.True(cover.GetPixel(128, 245).r < 0.1f);
    }
  }
}
