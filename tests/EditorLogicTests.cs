using System;
using System.IO;
using System.Linq;
using Calrero.Data;
using Component_DorderiaEditor;
using Component_FileDialog;
using Component_MnkEditor;
using Mnk.SongPackage;
using Xunit;

namespace Tests
{
  public class EditorLogicTests
  {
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
      0x4d, 0x54, 0x72, 0x6b, 0, 0, 0, 0x1b,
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
      Assert.Equal(new[] { "Song name", "Music director", "Artwork", "MIDI" }, results.Select(r => r.Title));
      Assert.Equal(ValidationLevel.Warning, results.Single(r => r.Title == "Artwork").Level);
      Assert.False(SongPackageValidator.Validate(package, Config(false)));
    }

    [Fact]
    public void MandatoryArtworkMissingMakesThePackageInvalid()
    {
      var package = CompletePackage();
      package.CoverBytes = null;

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

    [Fact]
    public void KeySignatureTableNamesEveryKeyOnce()
    {
      for (var i = 0; i < KeySignature.Names.Length; i++)
        Assert.Equal(KeySignature.Names[i], KeySignature.GetName(KeySignature.SharpsFlats[i], KeySignature.MajorMinor[i]));

      Assert.Equal(30, KeySignature.Names.Distinct().Count());
      Assert.Equal("C major", KeySignature.Names[0]);
      Assert.Equal("Eb minor", KeySignature.GetName(-6, 255));
      Assert.Null(KeySignature.GetName(8, 0));
    }
  }

  // The file dialog and MnkEditorFileDialog's blocker hook are static.
  [Collection("Engine")]
  public class EditorFileDialogJobTests : IDisposable
  {
    private readonly string dir = Path.Combine(Path.GetTempPath(), "editor-dialog-" + Guid.NewGuid().ToString("N"));

    public EditorFileDialogJobTests() { Directory.CreateDirectory(dir); }

    public void Dispose()
    {
      MnkEditorFileDialog.ChangeBlockerState = null;
      while (FileDialog.Answer("")) { }
      Directory.Delete(dir, true);
    }

    [Fact]
    public void SaveRecordingCopiesToTheChosenFile()
    {
      var source = Path.Combine(dir, "take 1.wav");
      File.WriteAllBytes(source, new byte[] { 1, 2, 3 });
      var blocker = new System.Collections.Generic.List<bool>();
      MnkEditorFileDialog.ChangeBlockerState = blocker.Add;

      ShareHelper.SaveRecording(source);
      Assert.Equal(new[] { true }, blocker);
      Assert.True(FileDialog.Answer(Path.Combine(dir, "keep")));

      Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(dir, "keep.wav")));
      Assert.Equal(new[] { true, false }, blocker);
      Assert.False(FileDialog.IsOpen);
    }

    [Fact]
    public void CancelledSaveRecordingCopiesNothing()
    {
      var source = Path.Combine(dir, "take.wav");
      File.WriteAllBytes(source, new byte[] { 1 });

      ShareHelper.SaveRecording(source);
      FileDialog.Answer("");

      Assert.Equal(new[] { source }, Directory.GetFiles(dir));
    }
  }
}
