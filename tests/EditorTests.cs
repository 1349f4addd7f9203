/*
 * Drives the song package editor in the MnkEditor scene through typed input lines and widget
 * values, then checks what the saved `.mnk` package and the files it writes contain after a
 * reopen. Each test instance builds a fresh temporary folder with instrument bundles, a MIDI
 * template and a sample MIDI file. It points the streaming and persistent data paths there, loads
 * the scene and runs two frames before the test starts. `Type` feeds handler names, clicks and
 * file dialog answers to `InputDriver` and lets frames pass. `Widget` then finds the UI components
 * by their trailing transform names so their values can be read or set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calrero.Data;
using Component_Calrero;
using Component_DorderiaEditor;
using Component_DorderiaPlayer;
using Component_MnkEditor;
using Component_SongPlayer;
using Component_Zip;
using Example;
using UnityEngine;
using UnityEngine.Runtime;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using KeySignature = Component_DorderiaEditor.KeySignature;
using Midi = NAudio.Midi;
using Object = UnityEngine.Object;

namespace Tests
{
  /// <summary>
  /// Part 003's SongPackageEditor as the MnkEditor scene holds it, driven as a user does: typed lines (handlers, clicks, file
  /// dialog answers) and the widgets' values.
  /// </summary>
  [Collection("Engine")]
  public class EditorTests : IDisposable
  {
    /// <summary>
    /// MusicXML with two empty parts named Voice and Guitar; the MIDI tab turns them into the "Part
    /// 1 - Voice" and "Part 2 - Guitar" choices offered to each channel.
    /// </summary>
    private const string TwoParts =
      "<score-partwise><part-list><score-part id=\"P1\"><part-name>Voice</part-name></score-part>" +
      "<score-part id=\"P2\"><part-name>Guitar</part-name></score-part></part-list><part id=\"P1\"/><part id=\"P2\"/></score-partwise>";

    /// <summary>
    /// A new GUID per test instance gives every test its own folder, so saved packages and exports
    /// never collide between tests.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "editor-" + Guid.NewGuid().ToString("N"));
    private readonly string streaming;

    // 120 BPM 4/4: a piano on channel 1, a steel guitar on channel 2, a kick on the drums (10).
    private static readonly byte[] SongMidi = MidiBytes.Make(480,
      (0, new Midi.TempoEvent(500000, 0)), (0, new Midi.TimeSignatureEvent(0, 4, 2, 24, 8)), (1, new Midi.PatchChangeEvent(0, 2, 25)),
      MidiBytes.Note(0, 1, 60, 480), MidiBytes.Note(0, 2, 48, 480), MidiBytes.Note(0, 10, 36, 480));

    /// <summary>
    /// xUnit builds a new instance for each test, so this setup and `Dispose` run around every
    /// single test. The environment variables are set before the scene loads so that the editor
    /// reads bundles and the template from the temporary folder.
    /// </summary>
    public EditorTests()
    {
      // Clears whatever scene and objects the previous test in the "Engine" collection left
      // behind.
      Engine.Reset();
      Directory.CreateDirectory(dir);
      // The instrument bundles give the program lists their names; the MIDI template is handed out from here too.
      streaming = At("streaming");
      Environment.SetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH", streaming);
      Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", At("persistent"));
      // Each bundle's file name pairs a bank-program number with an instrument name, so program 25
      // on channel 2 shows as the steel guitar and program 40 is available as "Violin".
      foreach (var name in new[] { "0-0 acoustic grand piano", "0-25 acoustic guitar (steel)", "0-40 violin", "d0-0 standard kit" })
        TestAssets.Bundle(Path.Combine(streaming, "Instruments", "Windows", name + ".bundle"));
      // The template holds one note and is distinct from `SongMidi`, so the template-download
      // check in the export test can tell the two files apart.
      File.WriteAllBytes(Path.Combine(streaming, "template.mid"), MidiBytes.Make(480, MidiBytes.Note(0, 1, 60, 480)));
      File.WriteAllBytes(At("song.mid"), SongMidi);
      MnkEditorScene.Register();
      SceneManager.LoadScene(MnkEditorScene.Name);
      // Two frames let the scene's components start before the first typed line.
      Engine.RunFrames(2);
    }

    /// <summary>
    /// Undoes the constructor in reverse and deletes the folder recursively. The blocker hook on
    /// the file dialog is cleared first, before the engine is reset.
    /// </summary>
    public void Dispose()
    {
      MnkEditorFileDialog.ChangeBlockerState = null;
      Engine.Reset();
      Environment.SetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH", null);
      Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
      Directory.Delete(dir, true);
    }

    /// <summary>
    /// Builds a package without the UI, lets the caller fill it, and writes it as a zip under the
    /// test folder. The returned path is the one later answered to the Open dialog.
    /// </summary>
    private string Package(string name, Action<SongPackage> fill)
    {
      var package = SongPackage.Create();
      fill(package);
      package.Save(new ZipWriter(At(name)));
      return At(name);
    }

    /// <summary>
    /// Returns -1 when no option has that text, and assigning -1 to a dropdown's value would not
    /// select the named entry.
    /// </summary>
    private static int Option(Dropdown dropdown, string text) => dropdown.options.FindIndex(o => o.text == text);

    /// <summary>
    /// Null whenever no editor is in the scene; the first test relies on this after Close.
    /// </summary>
    private static SongPackageEditor Editor => Object.FindObjectOfType<SongPackageEditor>();

    /// <summary>Runs a typed line and the frames its work takes (the MIDI tab waits 0.15 s before it fills).</summary>
    private static void Type(params string[] lines)
    {
      foreach (var line in lines)
      {
        InputDriver.Execute(line);
        Engine.RunFrames(15);
      }
    }

    /// <summary>
    /// Finds the first component of type T, inactive ones included, whose transform names match the
    /// path from the end upward. For "Channels/Channel 2/Program" the object must be named Program,
    /// its parent Channel 2 and that one's parent Channels. Any names above the path are ignored.
    /// `First` throws when nothing matches.
    /// </summary>
    private static T Widget<T>(string path) where T : Component
    {
      var names = path.Split('/');
      return Editor.GetComponentsInChildren<T>(true).First(c =>
      {
        var t = c.transform;
        // Walks up one parent per path segment; running out of parents before the segments end
        // counts as no match.
        for (var i = names.Length - 1; i >= 0; i--, t = t.parent)
          if (t == null || t.name != names[i]) return false;
        return true;
      });
    }

    private string At(string name) => Path.Combine(dir, name);

    [Fact]
    public void SongDetailsAndArtworkComeBackAfterSaveAndOpen()
    {
      // 40 x 20 is 800 pixels, which is why exactly 800 colours are repeated to fill the image.
      var image = new Texture2D(40, 20);
      image.SetPixels32(Enumerable.Repeat(new Color32(200, 30, 30, 255), 800).ToArray());
      File.WriteAllBytes(At("cover.png"), image.EncodeToPNG());

      // A line that opens a file dialog is followed by the dialog's answer: the artwork path, then
      // "song", which is saved as song.mnk. Dropdown indexes 1 and 5 come back as English and Pop,
      // as the assertions below show.
      Type("FileMenu.ButtonNew",
        "MetadataTab.InputFieldNameValueChanged Tum Hi Ho",
        "MetadataTab.InputFieldSingerValueChanged Arijit Singh",
        "MetadataTab.InputFieldLyricistValueChanged Mithoon",
        "MetadataTab.InputFieldDirectorValueChanged Mithoon",
        "MetadataTab.InputFieldMovieValueChanged Aashiqui 2",
        "MetadataTab.InputFieldYearValueChanged 2013",
        "MetadataTab.InputFieldProducerValueChanged Bhushan Kumar",
        "MetadataTab.DropdownLanguageValueChanged 1",
        "MetadataTab.DropdownGenreValueChanged 5",
        "MetadataTab.TogglePremiumValueChanged true",
        "MetadataTab.ButtonUploadArtwork", At("cover.png"),
        "FileMenu.ButtonSaveAs", At("song"),
        "FileMenu.ButtonClose");
      // Close removes the editor from the scene entirely, so nothing of the first session survives
      // into the reopen.
      Assert.Null(Editor);

      // Everything asserted from here on is read from the reopened package, not from the session
      // that typed it.
      Type("FileMenu.ButtonOpen", At("song.mnk"));

      var metaData = Editor.SongPackage.MetaData;
      Assert.Equal(("Tum Hi Ho", "Arijit Singh", "Mithoon", "Mithoon", "Aashiqui 2", "2013", "Bhushan Kumar", "English", "Pop", true),
        (metaData.SongName, metaData.Artist, metaData.Lyricist, metaData.MusicDirector, metaData.MovieName, metaData.Year,
          metaData.ProducerName, metaData.Language, metaData.Genre, metaData.IsPremium));
      // The form shows the opened package.
      Assert.Equal("Tum Hi Ho", Widget<InputField>("MetadataTab/Name").text);
      // The caption, not just the index, proves the dropdown was refreshed from the loaded
      // metadata.
      Assert.Equal("Pop", Widget<Dropdown>("MetadataTab/Genre").captionText.text);
      // The artwork is stored as a 256x256 JPEG and shown.
      var cover = Editor.SongPackage.CoverBytes;
      // FF D8 is the JPEG start-of-image marker, so the PNG that was uploaded was re-encoded.
      Assert.Equal(new byte[] { 0xff, 0xd8 }, cover.Take(2));
      var shown = (Texture2D)Widget<RawImage>("MetadataTab/Artwork").texture;
      Assert.Equal((256, 256), (shown.width, shown.height));
      // The artwork widget is active only once an image is shown.
      Assert.True(Widget<RawImage>("MetadataTab/Artwork").gameObject.activeSelf);
    }

    /// <summary>
    /// Clicking Party twice toggles it on and then off again. Only Romantic and Dance remain, in
    /// the order they were clicked.
    /// </summary>
    [Fact]
    public void TagsToggledInTheSongDetailsComeBackAfterSaveAndOpen()
    {
      // The scene's default tags are made into toggles while the editor is still hidden (Initialize).
      Type("FileMenu.ButtonNew", "Click Tags/Romantic", "Click Tags/Party", "Click Tags/Dance", "Click Tags/Party",
        "FileMenu.ButtonSaveAs", At("song"), "FileMenu.ButtonClose", "FileMenu.ButtonOpen", At("song.mnk"));

      Assert.Equal(new[] { "Romantic", "Dance" }, Editor.SongPackage.MetaData.Tags);
      // A selected tag is drawn at full alpha and an unselected one at 0.25.
      Assert.Equal((1f, 0.25f), (Widget<CanvasGroup>("Tags/Dance").alpha, Widget<CanvasGroup>("Tags/Party").alpha));
    }

    [Fact]
    public void MidiImportAndItsEditsComeBackAfterSaveAndOpen()
    {
      // The package starts with only the two-part MusicXML, so the MIDI tab's part lists come from
      // it.
      var path = Package("song.mnk", p => p.MusicXmlText = TwoParts);
      Type("FileMenu.ButtonOpen", path, "Click midi", "MidiTab.ButtonUploadMidi", At("song.mid"));

      // The channel list and the MusicXML list have a row for each channel that plays.
      Assert.Equal(new[] { "Channel 1", "Channel 2", "Channel 10" },
        Widget<ChannelList>("Channels").GetComponentsInChildren<ChannelListItem>().Select(i => i.name));
      // The caption comes from the bundle named for program 25, which `SongMidi` sets on channel
      // 2.
      Assert.Equal("Acoustic Guitar (steel)", Widget<Dropdown>("Channels/Channel 2/Program").captionText.text);
      Assert.Equal(new[] { "None", "Part 1 - Voice", "Part 2 - Guitar" }, Widget<Dropdown>("MusicXml/Channel 2/Tab/Part").options.Select(o => o.text));
      // Channel 10, the drum channel, gets no Tab row and so cannot be assigned a MusicXML part.
      Assert.DoesNotContain(Widget<Transform>("MusicXml/Channel 10").GetComponentsInChildren<Transform>(), t => t.name == "Tab");

      // Setting a Unity UI InputField's text or a Dropdown's value invokes its change listener, so
      // these edits reach the editor without typed lines. Tempo alone needs the explicit apply
      // handler.
      Widget<InputField>("MidiEditor/Tempo").text = "90";
      Type("MidiEditor.OnButtonApplyTempo");
      var numerator = Widget<Dropdown>("MidiEditor/Time Signature Numerator");
      numerator.value = Option(numerator, "6");
      var denominator = Widget<Dropdown>("MidiEditor/Time Signature Denominator");
      denominator.value = Option(denominator, "8");
      var key = Widget<Dropdown>("MidiEditor/Key Signature");
      key.value = Option(key, "D major");
      var program = Widget<Dropdown>("Channels/Channel 2/Program");
      program.value = Option(program, "Violin");
      // Index 2 is "Part 2 - Guitar" in the list asserted above; it comes back below as the
      // assignment {2} for channel 2.
      Widget<Dropdown>("MusicXml/Channel 2/Tab/Part").value = 2;
      Widget<InputField>("MidiEditor/Readme").text = "Play it softly.";
      // Octave Up asks for confirmation, and the Yes answer moves channel 2's note from 48 to 60.
      Type("Click Channel 2/Notation/Guitar", "Click Channel 2/Octave Up", "MessageBox.ButtonYes");
      // Plain Save writes back to the opened path, so the reopen reads the same file.
      Type("FileMenu.ButtonSave", "FileMenu.ButtonClose", "FileMenu.ButtonOpen", path, "Click midi");

      var package = Editor.SongPackage;
      MidiTweaker tweaker;
      using (var stream = new MemoryStream(package.MidiBytes))
        tweaker = new MidiTweaker(stream);
      tweaker.GetTimeSignature(out var beats, out var beatType);
      tweaker.GetKeySignature(out var sharpsFlats, out var majorMinor);
      // D major is stored as two sharps with the major flag 0 in the MIDI key signature.
      Assert.Equal((90, 6, 8, 2, 0), (tweaker.GetTempo(), beats, beatType, sharpsFlats, majorMinor));
      // Program 40 is the bundle named "violin", picked by its caption above.
      Assert.Equal(40, tweaker.Song.GetFirstProgramInChannel(2).Program);
      var events = new Midi.MidiFile(new MemoryStream(package.MidiBytes), false).Events;
      Assert.Equal(60, events.SelectMany(t => t).OfType<Midi.NoteOnEvent>().Single(n => n.Channel == 2).NoteNumber);
      Assert.Contains(events[0].OfType<Midi.TextEvent>(), t => t.MetaEventType == Midi.MetaEventType.Copyright);
      Assert.Equal("Guitar", package.SongData.ChannelsFind(c => c.ChannelNumber == 2).Notation);
      Assert.Equal(new[] { 2 }, package.SongData.GetMusicXmlAssignments(2, false));
      // The readme comes back with a trailing newline added to the typed text.
      Assert.Equal("Play it softly.\n", package.ReadmeText);
      // The MIDI tab shows them again.
      Assert.Equal("90", Widget<InputField>("MidiEditor/Tempo").text);
      Assert.Equal("D major", Widget<Dropdown>("MidiEditor/Key Signature").captionText.text);
      Assert.Equal("Violin", Widget<Dropdown>("Channels/Channel 2/Program").captionText.text);
    }

    [Fact]
    public void MidiExportTemplateAndEventsLogAreWritten()
    {
      // Each download or inspect line is answered with a bare name, and the editor adds the
      // extension: export.mid, "template copy.mid" and events.txt.
      Type("FileMenu.ButtonNew", "Click midi", "MidiTab.ButtonUploadMidi", At("song.mid"),
        "MidiTab.ButtonDownloadMidi", At("export"),
        "MidiTab.ButtonDownloadTemplate", At("template copy"),
        "MidiTab.ButtonInspectMidi", At("events"));

      Assert.Equal(Editor.SongPackage.MidiBytes, File.ReadAllBytes(At("export.mid")));
      // The downloaded template must match the streaming template byte for byte.
      Assert.Equal(File.ReadAllBytes(Path.Combine(streaming, "template.mid")), File.ReadAllBytes(At("template copy.mid")));
      var log = File.ReadAllText(At("events.txt"));
      // The events log lists tracks in order starting from 0, and it must reach at least a second
      // track.
      Assert.StartsWith("TRACK: 0", log);
      Assert.Contains("Copyright Example Studio", log);
      Assert.Contains("TRACK: 1", log);
    }

    [Fact]
    public void PreviewTabLoadsThePlayer()
    {
      // The package already has MIDI and a channel 2 with Guitar notation, so the preview has a
      // song to load without any MIDI tab work.
      var path = Package("song.mnk", p =>
      {
        p.MidiBytes = SongMidi;
        p.SongData.ChannelsAdd(new SongData.Channel(2, "Guitar"));
      });
      Type("FileMenu.ButtonOpen", path);
      // Only the page shown is active.
      Assert.Equal(new[] { "MetadataTab" }, Editor.GetComponentsInChildren<TabPage>().Select(p => p.name));
      Type("Click preview");

      var player = Editor.GetComponentInChildren<SongPackagePlayer>();
      // Loading the player takes an unknown number of frames; the used-voices label turns active
      // when it is done, with a cap of 600 frames.
      Assert.True(Engine.RunUntil(() => Widget<UsedVoicesLabel>("UsedVoices").gameObject.activeSelf, 600));
      // One more frame lets the layout settle before sizes are read.
      Engine.Frame();
      // The player and its strip fill the screen.
      Assert.Equal(new Vector2(1920f, 1080f), ((RectTransform)player.Controller.MusicView.transform).rect.size);
      Assert.NotNull(player.Controller.DalnodexPlayer.Song);
      // The editor's blocker must be hidden again once the player has loaded.
      Assert.False(Widget<Transform>("SongPackageEditor(Clone)/Blocker").gameObject.activeSelf);
      Assert.StartsWith("Voices: ", Widget<Text>("UsedVoices").text);

      // Leaving the tab unloads the song.
      Type("Click metadata");
      // Switching tabs sets the player's song back to null.
      Assert.Null(player.Controller.DalnodexPlayer.Song);
    }
  }
}
