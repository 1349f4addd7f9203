/*
 * Drives the song package player end to end through the engine's frame loop. Each test gets a
 * temporary persistent folder and a streaming folder holding one sine instrument bundle, a scene
 * with the player prefab, and a two-bar package saved to a zip and loaded. Tests click through the
 * input driver or call the view's handlers directly, step frames until a condition holds, and read
 * back the controller's state, labels and mixer. Loading, dialogs and renders finish over frames,
 * so each step waits with a frame or time limit before asserting. The engine and the path
 * variables are reset on construction and on disposal, so tests in the shared collection start
 * from a clean state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Calrero.Data;
using Component_Calrero;
using Component_DorderiaPlayer;
using Component_Gakufu;
using Component_MnkPlayer;
using Component_MusicView.Viewer;
using Component_SongPlayer;
using Component_Zip;
using Example;
using UnityEngine;
using UnityEngine.Runtime;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Midi = NAudio.Midi;

namespace Tests
{
  /// <summary>
  /// The song package player as the editor's preview tab hosts it: its prefab instantiated into a scene's canvas, an instrument
  /// bundle under streaming assets and a package made here.
  /// </summary>
  [Collection("Engine")]
  public class PlayerTests : IDisposable
  {
    // two parts: the voice's melody and a drum part
    private const string MusicXml = @"<score-partwise>
  <part-list><score-part id=""P1""/><score-part id=""P2""/></part-list>
  <part id=""P1"">
    <measure number=""1""><attributes><divisions>1</divisions><time><beats>4</beats><beat-type>4</beat-type></time>
      <clef><sign>G</sign><line>2</line></clef></attributes>
      <note><pitch><step>A</step><octave>4</octave></pitch><duration>4</duration><voice>1</voice><type>whole</type></note></measure>
    <measure number=""2""><note><pitch><step>A</step><octave>4</octave></pitch><duration>4</duration><voice>1</voice><type>whole</type></note></measure>
  </part>
  <part id=""P2"">
    <measure number=""1""><attributes><divisions>1</divisions><clef><sign>percussion</sign></clef></attributes>
      <note><unpitched><display-step>C</display-step><display-octave>5</display-octave></unpitched><duration>4</duration><voice>1</voice><type>whole</type></note></measure>
    <measure number=""2""><note><rest measure=""yes""/><duration>4</duration><voice>1</voice></note></measure>
  </part>
</score-partwise>";

    /// <summary>
    /// A fresh folder for each test instance, so runs do not share files; Dispose deletes it with
    /// everything beneath it.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N"));
    private readonly string persistent;
    private readonly SongPackagePlayer player;

    public PlayerTests()
    {
      // Clears whatever the previous test left in the engine before any scene, path or preference
      // is set up.
      Engine.Reset();
      persistent = Path.Combine(dir, "persistent");
      var streaming = Path.Combine(dir, "streaming");
      Directory.CreateDirectory(persistent);
      // Points the engine's persistent and streaming paths into the temporary folder before the
      // scene or the player that uses them is created.
      Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", persistent);
      Environment.SetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH", streaming);
      // The bundle's name parses as bank 0, program 0, the form BankProgramIndex.Parse reads, and
      // it is the only bundle created, under the Windows platform folder.
      TestAssets.Bundle(Path.Combine(streaming, "Instruments", "Windows", "0-0 sine piano.bundle"));

      // The scene is built in code: a canvas with the player prefab instantiated under it without
      // keeping world position.
      SceneBuilders.Register("PlayerTest", () =>
      {
        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
        UnityEngine.Object.Instantiate(PlayerScene.Prefab(), canvas.transform, false);
      });
      // A scene load completes on a frame, so one frame runs before the player component is looked
      // up.
      SceneManager.LoadScene("PlayerTest");
      Engine.Frame();
      player = UnityEngine.Object.FindObjectOfType<SongPackagePlayer>();
      player.Initialize(false, PlaybackLoader.Local(true));
    }

    public void Dispose()
    {
      // Same reset as the constructor; then the path variables are cleared and the whole temporary
      // tree is deleted recursively.
      Engine.Reset();
      Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
      Environment.SetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH", null);
      Directory.Delete(dir, true);
    }

    /// <summary>
    /// A patch change at tick 0 on track 1, the track where Package's notes also go by default.
    /// </summary>
    private static (int, Midi.MidiEvent) Program(int channel, int program) => (1, new Midi.PatchChangeEvent(0, channel, program));

    // Two bars at 120: the voice (channel 4) and a guitar (1) that song.json names, and a bass (2), a second guitar (5) and a
    // channel turned down to nothing (3) that only the MIDI has. song.json also names the drums (10), which the MusicXML has.
    private string Package(string musicXml = MusicXml)
    {
      // At 480 ticks a beat a 4/4 bar is 1920 ticks, so the second-bar notes start at 1920 and the
      // song spans 3840 ticks, 4 s at 120 bpm. song.json assigns MusicXML part 1 to the voice and
      // part 2 to the drums, both with the score flag set.
      var package = SongPackage.Create();
      package.MetaData.SongName = "Sine Song";
      package.MidiBytes = MidiBytes.Make(480,
        Program(1, 25), Program(2, 33), Program(3, 25), Program(5, 25),
        (1, new Midi.ControlChangeEvent(0, 3, Midi.MidiController.MainVolume, 0)),
        MidiBytes.Note(0, 4, 69, 1800), MidiBytes.Note(1920, 4, 72, 1800),
        MidiBytes.Note(0, 1, 64, 960), MidiBytes.Note(0, 2, 40, 960), MidiBytes.Note(0, 3, 60, 960), MidiBytes.Note(1920, 5, 67, 1800));
      package.SongData.ChannelsAdd(new SongData.Channel(1, "Guitar"));
      package.SongData.ChannelsAdd(new SongData.Channel(10, "Drums"));
      package.SongData.ChannelsAdd(new SongData.Channel(4, "Voice"));
      package.SongData.AddMusicXmlAssignment(4, 1, true);
      package.SongData.AddMusicXmlAssignment(10, 2, true);
      package.MusicXmlText = musicXml;
      package.Chords.AddLine(new List<string> { "C", "G" });
      package.Chords.AddLine(new List<string> { "Am", "F" });
      package.Lyrics.AddLine(new List<string> { "la", "la" });
      package.Lyrics.AddLine(new List<string> { "lo" });
      package.ReadmeText = "Sing it softly.";
      // Every call writes the same file name, so a second call in one test overwrites the first
      // package.
      var path = Path.Combine(dir, "song.mnk");
      package.Save(new ZipWriter(path));
      return path;
    }

    private bool Load(string path)
    {
      // Stays null until the player's callback answers; the wait below fails the test after 600
      // frames without an answer.
      bool? loaded = null;
      player.LoadSong(SongPackage.Open(new ZipReader(path, persistent)), ok => loaded = ok);
      Assert.True(Engine.RunUntil(() => loaded != null, 600));
      return loaded.Value;
    }

    /// <summary>
    /// Searches inactive children too, and Single throws when no child, or more than one, has that
    /// name.
    /// </summary>
    private T Find<T>(string name) where T : Component =>
      player.GetComponentsInChildren<T>(true).Single(c => c.name == name);

    /// <summary>
    /// Only active T components are listed, but each one's Label text is found even when that Text
    /// is inactive; the result keeps hierarchy order.
    /// </summary>
    private static string[] Labels<T>(Component parent) where T : Component =>
      parent.GetComponentsInChildren<T>().Select(c => c.GetComponentsInChildren<Text>(true).First(t => t.name == "Label").text).ToArray();

    // Work of a background thread (the renders) ends in real time, not after a number of frames: frames run until it is done,
    // a minute at most (a loaded 2-core machine renders slowly).
    private static bool RunUntilRendered(Func<bool> condition)
    {
      var watch = System.Diagnostics.Stopwatch.StartNew();
      while (!condition())
      {
        // Gives up after 60 s of wall time and returns false, which every caller asserts against.
        if (watch.Elapsed.TotalSeconds > 60) return false;
        Engine.Frame();
        // Sleeping a millisecond between frames gives the render thread time to run instead of
        // spinning.
        System.Threading.Thread.Sleep(1);
      }
      return true;
    }

    // a dialog's answer: the button, then its close animation
    private void Answer(bool yes)
    {
      // Taken once before both waits, so they watch the same dialog object: it must first open,
      // then close after the click.
      var question = player.Controller.Question;
      Assert.True(Engine.RunUntil(() => question.gameObject.activeInHierarchy, 120));
      InputDriver.Execute(yes ? "Click YesButton" : "Click NoButton");
      Assert.True(Engine.RunUntil(() => !question.gameObject.activeInHierarchy, 120));
    }

    [Fact]
    public void LoadSongReachesTheLoadedStateWithTheSongsChannelsAndNotation()
    {
      Assert.True(Load(Package()));

      var controller = player.Controller;
      // The channels were added as 1, 10, 4 but come back as 4, 1, 10, the same order the
      // instrument toggles are labelled in below.
      Assert.Equal(new[] { 4, 1, 10 }, controller.SongChannels.Select(c => c.ChannelNumber));
      // Trimmed because a saved text comes back with a trailing newline.
      Assert.Equal("Sing it softly.", controller.ReadmeText.Trim());
      Assert.NotNull(controller.DalnodexPlayer.Song);
      var notation = controller.MusicView.Notation;
      // Both MusicXML parts have two measures, matching the MIDI's two bars.
      Assert.Equal(2, notation.Song.Measures.Count);
      // The voice gets a score and the drums a tab, although both assignments were made with the
      // score flag.
      Assert.NotNull(notation.GetScore(4));
      Assert.NotNull(notation.GetTab(10));
      // The view starts on channel 4, the first of the song's channels.
      Assert.Equal(4, controller.MusicView.Channel);
      Assert.Equal(new[] { "Voice", "Guitar", "Drums" }, Labels<ToggleButton>(Find<ChannelToggle>("InstrumentButtons")));
      // After a successful load the loading overlay is hidden, the info button shown and page mode
      // offered, since a score exists.
      Assert.False(Find<Transform>("loading").gameObject.activeSelf);
      Assert.True(Find<Transform>("infoButton").gameObject.activeSelf);
      Assert.True(player.View.pageModeButton.activeSelf);
    }

    [Fact]
    public void ScoreWithLyricsAndATempoMarkIsLaidOut()
    {
      const string note = "<octave>4</octave></pitch><duration>4</duration><voice>1</voice><type>whole</type>";
      var xml = MusicXml.Replace(note, note + "<lyric><text>la</text></lyric>")
        .Replace("2</line></clef></attributes>", "2</line></clef></attributes><direction><direction-type><words>Andante</words></direction-type>" +
          "<direction-type><metronome><beat-unit>half</beat-unit><per-minute>60</per-minute></metronome></direction-type></direction>");
      Assert.True(Load(Package(xml)));

      var view = player.Controller.MusicView;
      Assert.Equal(2, view.MeasureViews.Count);
      Assert.All(view.MeasureViews, m => Assert.IsType<GakufuMeasureAdapter>(m));
      var score = view.GetComponentInChildren<ScoreView>();
      // Each of the two score measures holds exactly one lyric, laid out with a positive width.
      Assert.All(score.Measures, m => Assert.True(m.LyricViews.Single().Size.x > 0));
      // The metronome mark's half-note beat at 60 per minute becomes this tempo label.
      Assert.Equal("h =60", ((Text)Inspector.Get(view, "tempoLabel")).text);
    }

    [Fact]
    public void ClickOnTheScoreSeeksThere()
    {
      Load(Package());

      // Clicks the second score measure by its path in the scene; the tick is read straight after,
      // so the seek takes effect within the click.
      InputDriver.Execute("Click MusicView(Clone)/Content/ScoreView(Clone)/Measure 2");

      // bar 2 of 4/4 at 480 ticks a beat
      Assert.InRange(player.Controller.DalnodexPlayer.CurrentTick, 1920, 3839);
      // The marker moves with the measures: once the heard position gets there, it stands on the one clicked.
      var view = player.Controller.MusicView;
      var corners = new Vector3[4];
      ((Transform)Inspector.Get(view, "content")).GetComponentsInChildren<RectTransform>().Single(t => t.name == "Measure 2").GetWorldCorners(corners);
      var marker = (Transform)Inspector.Get(view, "marker");
      // World corners run bottom-left, top-left, top-right, bottom-right, so the marker's x must
      // lie between corner 0 and corner 2 of the clicked measure.
      Assert.True(Engine.RunUntil(() => marker.position.x > corners[0].x && marker.position.x < corners[2].x, 60));
    }

    [Fact]
    public void BrokenMusicXmlLeavesTheSongWithoutScores()
    {
      // A truncated document still loads: the song plays from MIDI alone, and without a score the
      // page mode button stays hidden.
      Assert.True(Load(Package("<score-partwise><part")));

      Assert.Null(player.Controller.MusicView.Notation.GetScore(4));
      Assert.False(player.View.pageModeButton.activeSelf);
    }

    [Fact]
    public void PackageWithoutMidiFailsToLoadAndShowsNoSong()
    {
      // A new package has no MIDI bytes, so loading must fail and leave the player empty: no song,
      // no song data, no info button and no channel toggles.
      var package = SongPackage.Create();
      bool? loaded = null;

      player.LoadSong(package, ok => loaded = ok);
      Assert.True(Engine.RunUntil(() => loaded != null, 600));

      Assert.False(loaded);
      Assert.Null(player.Controller.DalnodexPlayer.Song);
      Assert.Null(player.Controller.SongData);
      Assert.False(Find<Transform>("infoButton").gameObject.activeSelf);
      Assert.Empty(Find<ChannelToggle>("InstrumentButtons").GetComponentsInChildren<ToggleButton>());
    }

    [Fact]
    public void PlaybackButtonsChangeThePlayer()
    {
      Load(Package());
      var view = player.View;
      var dalnodex = player.Controller.DalnodexPlayer;

      // Playback starts a few frames after the click, not within it; two more frames then let the
      // tick advance before the second press pauses.
      InputDriver.Execute("Click Footer/PlayButton");
      Assert.False(dalnodex.IsPlaying);
      Assert.True(Engine.RunUntil(() => dalnodex.IsPlaying, 300));
      Engine.RunFrames(2);
      view.OnPlayButtonPressed();
      Assert.False(dalnodex.IsPlaying);
      Assert.True(dalnodex.CurrentTick > 0);
      // Pause kept the position above; stop rewinds it to tick 0.
      view.OnStopButtonPressed();
      Assert.Equal(0, dalnodex.CurrentTick);

      // The loop button cycles through three states, selection, all and off, and looping is on in
      // the first two.
      var loops = new List<string>();
      for (var i = 0; i < 3; i++)
      {
        view.OnLoopButtonPressed();
        loops.Add((dalnodex.IsLooping ? "on " : "off ") + Find<Text>("LoopLabel").text);
      }
      Assert.Equal(new[] { "on LOOP SELECTION", "on LOOP ALL", "off LOOP OFF" }, loops);

      view.OnMetronomeButtonPressed();
      Assert.True(dalnodex.Metronome);
      // The metronome setting is also stored in the preferences, as 1.
      Assert.Equal(1, PlayerPrefs.GetInt("metronome"));

      // Thirteen presses up stop at the upper limit of 12 semitones; one press down then shows 11
      // on the label.
      for (var i = 0; i < 13; i++) view.OnTransposeButtonPressed(true);
      Assert.Equal(12, dalnodex.Transpose);
      view.OnTransposeButtonPressed(false);
      Assert.Equal("11", Find<Text>("TransposeLabel").text);

      // Twenty presses down stop at 25% speed; one press up adds 5% there, giving 0.3 and the
      // label 30%.
      for (var i = 0; i < 20; i++) view.OnTempoButtonPressed(false);
      Assert.Equal(0.25f, dalnodex.Speed);
      view.OnTempoButtonPressed(true);
      Assert.Equal(0.3f, dalnodex.Speed, 3);
      Assert.Equal("30%", Find<Text>("SpeedLabel").text);
    }

    [Fact]
    public void VolumePopupLabelsTheAudibleChannelsAndMutesAndSolos()
    {
      Load(Package());
      var controller = player.Controller;

      // The popup's sliders are in place one frame after the button press.
      player.View.ButtonVolumePressed();
      Engine.Frame();

      var popup = Find<VolumePopup>("VolumePopup");
      var sliders = popup.GetComponentsInChildren<VolumeSlider>().ToDictionary(s => s.Label.text);
      // The three song.json channels come first, in toggle order, then the MIDI-only ones: channel
      // 2's program 33 gives Bass, and channel 5, with the same program 25 as the named guitar,
      // becomes Guitar 2. Channel 3, turned down to 0, gets no slider, while the drums get one
      // from song.json alone. ToDictionary needs the labels to be distinct.
      Assert.Equal(new[] { "Voice", "Guitar", "Drums", "Bass", "Guitar 2" }, sliders.Keys);
      Assert.Equal(new[] { 4, 1, 10, 2, 5 }, sliders.Values.Select(s => s.Channel));

      sliders["Bass"].OnMuteButtonPressed();
      Assert.True(controller.GetMute(2));
      Assert.False(sliders["Bass"].muteButton.Toggled);
      // moving a muted channel's slider sets its volume (linear over -20..0 dB) and unmutes it
      sliders["Bass"].slider.value = 0.5f;
      Assert.False(controller.GetMute(2));
      // A slider value of 0.5 maps to -10 dB on the -20..0 dB scale, an amplitude of 10^(-10/20) ≈
      // 0.316.
      Assert.Equal(0.316f, controller.GetVolume(2), 3);

      // Soloing the voice leaves it audible and makes the guitar inaudible.
      sliders["Voice"].OnSoloButtonPressed();
      Assert.True(controller.GetSolo(4));
      Assert.True(controller.GetAudible(4));
      Assert.False(controller.GetAudible(1));
    }

    [Fact]
    public void KaraokeRecordsOverTheBackingTrackAndSharesTheMixAsWav()
    {
      Load(Package());
      var controller = player.Controller;
      var mixer = controller.AudioPlayer.Mixer;
      var karaoke = Find<KaraokeView>("KaraokeView");
      string shared = null;
      player.Share += path => shared = path;

      // Recording asks first; answering yes opens the karaoke view and renders the backing track
      // on a background thread, which is why the wait is in real time.
      player.View.OnRecordButtonPressed();
      Answer(true);
      Assert.True(karaoke.gameObject.activeInHierarchy);
      Assert.True(controller.InKaraokeMode);
      // The render is done when the mixer holds one layer and the progress indicator is hidden
      // again.
      Assert.True(RunUntilRendered(() => mixer.Layers.Count == 1 && !controller.Progress.gameObject.activeSelf));
      var backing = mixer.Layers[0].AudioData;
      // The song is 3840 ticks, 4 s at 120 bpm, so the rendered backing falls between 3.9 and 6 s.
      Assert.InRange(backing.Duration, 3.9, 6);
      // The backing layer carries exactly one effect, an equalizer.
      Assert.IsType<FastEqualizerEffect>(Assert.Single(mixer.Layers[0].Effects));

      // The karaoke record button also asks; after yes the mixer plays and, once the take ends,
      // the voice is added as a second layer.
      InputDriver.Execute("Click KaraokeView/RecordButton");
      Answer(true);
      Assert.True(Engine.RunUntil(() => mixer.IsPlaying, 600));
      Assert.True(Engine.RunUntil(() => mixer.Layers.Count == 2, 1200));
      // the take runs from before the count-in to a second after the song; its offset takes the count-in back out
      var voice = mixer.Layers[1].AudioData;
      Assert.InRange(voice.Duration + mixer.Layers[1].OffsetInSeconds, backing.Duration + 0.6, backing.Duration + 1.1);
      // The take is silent: every recorded sample is 0.
      Assert.All(Enumerable.Range(0, voice.Data.ShortsLength).Select(i => voice.Data.Shorts[i]), s => Assert.Equal(0, s));

      // Saving asks again; the mix is then rendered on a background thread and handed to the Share
      // event as a file path.
      karaoke.OnButtonSave();
      Answer(true);
      Assert.True(RunUntilRendered(() => shared != null));

      // The mix is written as recording.wav in the persistent data folder.
      Assert.Equal(Path.Combine(persistent, "recording.wav"), shared);
      var wav = File.ReadAllBytes(shared);
      Assert.Equal("RIFF", Encoding.ASCII.GetString(wav, 0, 4));
      // In a canonical 44-byte WAV header, bytes 28 to 31 hold the byte rate and bytes 40 to 43
      // the data size, so their ratio is the mix's length in seconds.
      var seconds = BitConverter.ToInt32(wav, 40) / (double)(BitConverter.ToInt32(wav, 28));
      Assert.InRange(seconds, backing.Duration - 0.2, backing.Duration + 2.5);
    }

    [Fact]
    public void PageViewShowsTheMusicXmlScoreOfTheChannel()
    {
      Load(Package());
      var page = Find<PageView>("PageView");

      // Page mode swaps the scrolling music view for the page view, which shows the same two
      // measures; back restores both the player view and the music view.
      player.View.OnPageButtonPressed();

      Assert.True(page.gameObject.activeInHierarchy);
      Assert.False(player.Controller.MusicView.gameObject.activeSelf);
      Assert.Equal(2, page.ScoreView.Measures.Count);
      page.OnBack();
      Assert.False(page.gameObject.activeSelf);
      Assert.True(player.View.gameObject.activeSelf && player.Controller.MusicView.gameObject.activeSelf);
    }
  }
}
