/*
 * Checks that a song package survives a save to a zip file and a reopen, and how its parts read
 * and write their text: song.json and info.json, the chords and lyrics tables, and the generic
 * table's edit operations. Round-trip tests write the package with ZipWriter, list the entries a
 * ZipReader finds in ordinal order and open the package from that reader. The remaining tests call
 * FromJson, ToJson, FromCsv and ToCsv directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calrero.Data;
using Component_Zip;
using Xunit;

namespace Tests
{
  public class SongPackageTests : IDisposable
  {
    /// <summary>
    /// A fresh folder for each test instance, removed with its contents in Dispose.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "songpackage-" + Guid.NewGuid().ToString("N"));

    public SongPackageTests() { Directory.CreateDirectory(dir); }

    public void Dispose() { Directory.Delete(dir, true); }

    private SongPackage SaveAndOpen(SongPackage package, out string[] entries)
    {
      var path = Path.Combine(dir, "song.mnk");
      package.Save(new ZipWriter(path));
      // The reader gets the test folder as its second argument; entries are sorted ordinally so
      // the comparison does not depend on their order in the zip.
      var reader = new ZipReader(path, dir);
      entries = reader.FileNames.OrderBy(n => n, StringComparer.Ordinal).ToArray();
      return SongPackage.Open(reader);
    }

    [Fact]
    public void SavedPackageOpensTheSame()
    {
      var package = SongPackage.Create();
      package.MetaData.SongName = "Tum Hi Ho";
      package.MetaData.Artist = "Arijit";
      package.MetaData.Year = "2013";
      package.MetaData.IsPremium = true;
      package.MetaData.SetTags(new[] { "slow", "love" });
      package.SongData.ChannelsAdd(new SongData.Channel(2, "Bass"));
      package.SongData.ChannelsAdd(new SongData.Channel(4, "Voice", 0, "Lead"));
      package.SongData.ChannelsFind(c => c.ChannelNumber == 2).SetTabTranspose(package.SongData, -12);
      package.SongData.PreferScore = true;
      package.SongData.AddMusicXmlAssignment(4, 1, true);
      package.SongData.AddMusicXmlAssignment(2, 2, true);
      package.SongData.AddMusicXmlAssignment(2, 3, false);
      package.Chords.AddLine(new List<string>());
      package.Chords.AddLine(new List<string> { "Am", "F" });
      package.Lyrics.AddLine(new List<string> { "tum", "hi" });
      package.MidiBytes = new byte[] { 0x4d, 0x54, 0x68, 0x64, 0, 0, 0, 6 };
      package.MusicXmlText = "<score-partwise/>";
      package.ReadmeText = "Capo 2";
      package.CoverBytes = new byte[] { 0xff, 0xd8, 0xff, 0xd9 };

      var opened = SaveAndOpen(package, out var entries);

      // Every part is set, so all eight entries appear.
      Assert.Equal(new[] { "chords.csv", "cover.jpg", "info.json", "lyrics.csv", "readme.txt", "song.json", "song.mid", "song.xml" }, entries);
      Assert.Equal("Tum Hi Ho", opened.MetaData.SongName);
      Assert.Equal("Arijit", opened.MetaData.Artist);
      Assert.Equal("2013", opened.MetaData.Year);
      Assert.True(opened.MetaData.IsPremium);
      Assert.Equal(new[] { "slow", "love" }, opened.MetaData.Tags);
      // Language was never set, so this is the default a new package carries.
      Assert.Equal("Hindi", opened.MetaData.Language);
      // Channels come back in notation order (Voice before Bass).
      Assert.Equal(new[] { "4 Voice Lead 0", "2 Bass  -12" },
        opened.SongData.Channels.Select(c => $"{c.ChannelNumber} {c.Notation} {c.Label} {c.TabTranspose}"));
      Assert.True(opened.SongData.PreferScore);
      Assert.False(opened.SongData.HideKeyName);
      // Score and tab assignments come back per channel and kind; a kind with nothing assigned
      // reads as null, not as an empty list.
      Assert.Equal(new[] { 1 }, opened.SongData.GetMusicXmlAssignments(4, true));
      Assert.Null(opened.SongData.GetMusicXmlAssignments(4, false));
      Assert.Equal(new[] { 2 }, opened.SongData.GetMusicXmlAssignments(2, true));
      Assert.Equal(new[] { 3 }, opened.SongData.GetMusicXmlAssignments(2, false));
      // The empty first chord line still counts, so the line count stays 2.
      Assert.Equal(2, opened.Chords.LineCount);
      Assert.Equal(new[] { "Am", "F" }, opened.Chords.Chords[1]);
      Assert.Equal(new[] { "tum", "hi" }, opened.Lyrics.Lyrics[0]);
      Assert.Equal(package.MidiBytes, opened.MidiBytes);
      // Texts gain a trailing newline when saved.
      Assert.Equal("<score-partwise/>\n", opened.MusicXmlText);
      Assert.Equal("Capo 2\n", opened.ReadmeText);
      Assert.Equal(package.CoverBytes, opened.CoverBytes);
    }

    [Fact]
    public void EmptyMidiIsWrittenButBlankTextsAndBlankTablesAreNot()
    {
      var package = SongPackage.Create();
      package.MidiBytes = new byte[0];
      package.MusicXmlText = "";
      package.Chords.AddLine(new List<string>());
      package.Lyrics.AddLine(new List<string> { "" });

      var opened = SaveAndOpen(package, out var entries);

      // info.json and song.json are always written, and an empty MIDI array still yields song.mid;
      // empty MusicXML text, an empty chord line and a lyric line of one empty cell yield no
      // entries.
      Assert.Equal(new[] { "info.json", "song.json", "song.mid" }, entries);
      Assert.Empty(opened.MidiBytes);
    }

    [Fact]
    public void SongJsonWithMissingKeysKeepsDefaults()
    {
      var songData = new SongData();
      // Unknown keys such as other are ignored, and missing ones keep their defaults.
      songData.FromJson("{ \"musicXml\": [ { \"channel\": 10, \"score\": [1] } ], \"preferScore\": true, \"other\": 5 }");

      // Channel 10 with a score part counts as MusicXML drums, although it has no channels entry.
      Assert.True(songData.HasMusicXmlDrums());
      // The element's own "tab" list survives the missing key.
      Assert.Null(songData.GetMusicXmlAssignments(10, false));
      Assert.Equal(0, songData.ChannelsCount);
      Assert.True(songData.PreferScore);

      var metaData = new SongMetaData();
      // The unknown version key is ignored; Language falls back to Hindi and Artist to an empty
      // string.
      metaData.FromJson("{\"songName\":\"X\",\"version\":\"1.0\"}");
      Assert.Equal("X", metaData.SongName);
      Assert.Equal("Hindi", metaData.Language);
      Assert.Equal("", metaData.Artist);
    }

    [Fact]
    public void SongJsonIsWrittenInFileLayout()
    {
      var songData = new SongData();
      songData.ChannelsAdd(new SongData.Channel(10, "Drums"));
      songData.ChannelsAdd(new SongData.Channel(1, "Guitar"));
      songData.AddMusicXmlAssignment(1, 2, false);

      // Channels are written by channel number, 1 before 10, though added the other way round;
      // keys inside a channel are alphabetical, an empty list stays on one line, indents are four
      // spaces, lines end in \n and the text has no trailing newline.
      Assert.Equal(
        "{\n" +
        "    \"channels\": [\n" +
        "        {\n" +
        "            \"channel\": 1,\n" +
        "            \"label\": \"\",\n" +
        "            \"notation\": \"Guitar\",\n" +
        "            \"tabTranspose\": 0\n" +
        "        },\n" +
        "        {\n" +
        "            \"channel\": 10,\n" +
        "            \"label\": \"\",\n" +
        "            \"notation\": \"Drums\",\n" +
        "            \"tabTranspose\": 0\n" +
        "        }\n" +
        "    ],\n" +
        "    \"musicXml\": [\n" +
        "        {\n" +
        "            \"channel\": 1,\n" +
        "            \"score\": [],\n" +
        "            \"tab\": [\n" +
        "                2\n" +
        "            ]\n" +
        "        }\n" +
        "    ],\n" +
        "    \"hideKeyName\": false,\n" +
        "    \"preferScore\": false\n" +
        "}", songData.ToJson());
    }

    [Fact]
    public void LeadingEmptyMeasuresKeepTheirRows()
    {
      var chords = new ChordsData();
      // Rows split on CRLF: the two leading empty rows stay as rows 0 and 1, while the trailing
      // empty rows are dropped, leaving 4 lines.
      chords.FromCsv("\r\n\r\nC,G\r\nAm\r\n\r\n");
      // Refresh keeps that row count.
      chords.Refresh();

      Assert.Equal(4, chords.LineCount);
      Assert.Empty(chords.Chords[0]);
      Assert.Equal(new[] { "C", "G" }, chords.Chords[2]);
      Assert.Equal(new[] { "Am" }, chords.Chords[3]);
    }

    [Fact]
    public void AllFourSeparatorsSplitCells()
    {
      var lyrics = new LyricsData();
      // Comma, tab, semicolon and bar all separate cells, and the spaces around a cell are
      // trimmed.
      lyrics.FromCsv(" a,b\tc;d|e \nf,,g");

      Assert.Equal(new[] { "a", "b", "c", "d", "e" }, lyrics.GetLine(0));
      Assert.Equal(new[] { "f" }, lyrics.Lyrics[1]);
      Assert.Equal("a,b,c,d,e\nf,,g\n", lyrics.ToCsv());
    }

    [Fact]
    public void EditOperationsChangeCellsAndReportEachChange()
    {
      var csv = new CsvData();
      var events = new List<string>();
      // Loaded before subscribing, so FromCsv adds nothing to the list.
      csv.FromCsv("a,b\nc");
      csv.Changed += events.Add;

      // Traced: a,b / c, then d becomes a third line, e joins c, x goes between a and b, y
      // replaces a, b (now cell 2) is removed and the d line goes, leaving y,x / c,e.
      csv.AddLine(new List<string> { "d" });
      csv.AddCell(1, "e");
      csv.InsertCell(0, 1, "x");
      csv.SetCell(0, 0, "y");
      csv.RemoveCell(0, 2);
      csv.RemoveLine(2);

      Assert.Equal("y,x\nc,e\n", csv.ToCsv());
      Assert.Equal(2, csv.ColumnCount(1));
      Assert.Equal("e", csv.GetCell(1, 1));
      Assert.Equal(new[] { "line.add", "cell.add", "cell.insert", "cell.set", "cell.remove", "line.remove" }, events);

      // Refresh raises no Changed event, so the count stays 6.
      csv.Refresh();
      Assert.Equal(6, events.Count);
    }

    [Fact]
    public void ChordsAreStyledAndRowsStopAtFirstEmptyCell()
    {
      var chords = new ChordsData();
      // Roots are capitalized, # and b become ♯ and ♭, maj7 becomes M7, Sus4 is lowercased, dim
      // and aug become ° and +, and NC becomes N.C.; the empty cell ends the row, so D is dropped.
      chords.FromCsv("c#m7,Bb,Gmaj7,CSus4,Edim,Faug,NC,,D");

      Assert.Equal(new[] { "C♯m7", "B♭", "GM7", "Csus4", "E°", "F+", "N.C." }, chords.Chords[0]);
    }
  }
}
