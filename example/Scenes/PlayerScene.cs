// The song package player as its prefab holds it (part 004's SongPackagePlayer, which 003's preview tab instantiates): the objects
// and components, the Inspector values (prefabs, prototypes, icons, animations, effects, persistent listeners) and the references
// between objects that the scene loader's fill would otherwise give to one shared object; every other null serialized field is
// left to SceneLoader's fill, run here on the prefab as Unity's asset would come filled.
using System;
using System.Linq;
using Component_Calrero;
using Component_DorderiaPlayer;
using Component_Gakufu;
using Component_MnkPlayer;
using Component_MusicView.Viewer;
using GakufuAssets;
using UnityEngine;
using static Example.Inspector;
using UnityEngine.Runtime;
using UnityEngine.UI;

namespace Example
{
  /// <summary>
  /// Builds the player as a tree of Node objects made through Engine.NewPrefab, so no child is part
  /// of a scene until Instantiate copies the root. Each builder returns the component it made, so
  /// its caller can hand it to Set. The field names given to Set are plain strings and must match
  /// the components' field names. The method names are taken with nameof, so renaming a handler is
  /// caught when compiling.
  /// </summary>
  public static class PlayerScene
  {
    /// <summary>Icons of the channel buttons and mixer rows, by notation order (Voice .. Drums, SongData.GetNotationOrder).</summary>
    private const int IconCount = 9;

    /// <summary>Makes the player prefab (kept out of the scene; Instantiate copies it in).</summary>
    public static SongPackagePlayer Prefab()
    {
      // The root gets a RectTransform because Stretch casts the transform to one, and the cast
      // throws on a plain Transform.
      var root = Engine.NewPrefab("SongPackagePlayer", typeof(RectTransform));
      Stretch(root.transform);
      var player = root.AddComponent<SongPackagePlayer>();
      // No field here points at Sounds; its null fields are left to the fill at the end of this
      // method.
      Add<Sounds>(root.transform, "Sounds");

      var font = PlaceholderFonts.CreateMusicFont();
      // Nine placeholder sprites, Icon0 to Icon8. The same array instance goes to both the channel
      // buttons and the volume sliders, so an index names the same icon in both.
      var icons = Enumerable.Range(0, IconCount).Select(i => Placeholder("Icon" + i)).ToArray();

      // This is made before the three views. Under uGUI's sibling draw order, the music view
      // container therefore lies beneath the playback, karaoke and page views added after it.
      var musicViewContainer = Node(root.transform, "MusicViewContainer");
      Stretch(musicViewContainer.transform);
      var playbackView = PlaybackView(root.transform, icons);
      var karaokeView = KaraokeView(root.transform);
      var pageView = PageView(root.transform);

      var controller = Add<PlaybackController>(root.transform, "PlaybackController");
      Set(controller, "musicViewContainer", musicViewContainer.transform);
      // Both player prefabs are separate roots, not children of root, so the fill below never
      // reaches them.
      Set(controller, "dalnodexPlayerPrefab", Engine.NewPrefab("DalnodexPlayer", typeof(AudioSource), typeof(DalnodexPlayer)).GetComponent<DalnodexPlayer>());
      Set(controller, "audioPlayerPrefab", Engine.NewPrefab("AudioDataPlayer", typeof(AudioSource), typeof(AudioDataPlayer)).GetComponent<AudioDataPlayer>());
      // The music view prefab is also its own root, so MusicViewPrefab runs its own fill before
      // returning.
      Set(controller, "musicViewPrefab", MusicViewPrefab(font));
      Set(controller, "info", InfoDialog(root.transform));
      Set(controller, "question", QuestionDialog(root.transform));
      Set(controller, "progress", ProgressDialog(root.transform));

      // The four references are set only after every view and the controller exist, since each Set
      // needs the finished component.
      Set(player, "playbackController", controller);
      Set(player, "playbackView", playbackView);
      Set(player, "karaokeView", karaokeView);
      Set(player, "pageView", pageView);

      // This must run after every Set, because the fill takes only the fields that are still null.
      // Passing true to GetComponentsInChildren also reaches the inactive popups, countdowns and
      // progress dialog, and the list includes the root itself.
      SceneLoader.FillAndDeserialize(root.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToList());
      return player;
    }

    // ---------------------------------------------------------------- playback

    private static PlaybackView PlaybackView(Transform parent, Sprite[] icons)
    {
      var view = Add<PlaybackView>(parent, "PlaybackView");
      var t = view.transform;
      Stretch(t);

      // Header and footer are the two CanvasGroups handed to the Fader below.
      var header = Add<CanvasGroup>(t, "Header");
      var footer = Add<CanvasGroup>(t, "Footer");
      Add<HeaderAdjustment>(header.transform, "HeaderBackground");
      Add<Image>(header.transform, "HeaderLine").gameObject.AddComponent<ThemeGraphic>();
      var fader = Add<Fader>(t, "Fader");
      // The Fader's own CanvasGroup sits on the Fader object and is a different group from the
      // header and footer ones.
      Set(fader, "canvasGroup", fader.gameObject.AddComponent<CanvasGroup>());
      Set(fader, "header", header);
      Set(fader, "footer", footer);

      // Each Toggle gets a persistent listener to the named PlaybackView method, with no argument.
      Set(view, "playButton", Toggle(footer.transform, "PlayButton", view, nameof(view.OnPlayButtonPressed)));
      Set(view, "recordButton", Toggle(footer.transform, "RecordButton", view, nameof(view.OnRecordButtonPressed)));
      Set(view, "loopButton", Toggle(footer.transform, "LoopButton", view, nameof(view.OnLoopButtonPressed)));
      Set(view, "metronomeButton", Toggle(footer.transform, "MetronomeButton", view, nameof(view.OnMetronomeButtonPressed)));
      Set(view, "loopLabel", Add<Text>(footer.transform, "LoopLabel"));
      Set(view, "speedLabel", Add<Text>(footer.transform, "SpeedLabel"));
      Set(view, "transposeLabel", Add<Text>(footer.transform, "TransposeLabel"));
      // pageModeButton is assigned directly rather than through Set, and it holds the button's
      // GameObject, not the Button.
      view.pageModeButton = Button(footer.transform, "PageModeButton", view, nameof(view.OnPageButtonPressed)).gameObject;
      Set(view, "infoButton", Button(t, "infoButton", view, nameof(view.ButtonInfoPressed)).gameObject);
      Set(view, "volumeButton", Button(t, "volumeButton", view, nameof(view.ButtonVolumePressed)).gameObject);
      Set(view, "headerLeftBlocker", Button(t, "headerLeftBlocker", view, nameof(view.ButtonHeaderLeftBlocker)).gameObject);

      var modes = Add<ModeToggle>(header.transform, "ModeButtons");
      // The index becomes each button's fixed argument: Score passes 0, Tab 1 and Lyrics 2 to
      // ButtonPressed. A boxed 0 is not null, so even Score takes the argument path in Button<T>.
      Set(modes, "buttons", new[] { "Score", "Tab", "Lyrics" }.Select((n, i) => Toggle(modes.transform, n, modes, nameof(modes.ButtonPressed), i)).ToArray());
      Set(view, "modeButtons", modes);

      var channels = Add<ChannelToggle>(header.transform, "InstrumentButtons");
      // The prototype gets no target, so Button<T> adds no click listener to it.
      var prototype = Toggle(channels.transform, "ChannelButton");
      Add<Image>(prototype.transform, "Icon");
      Add<Text>(prototype.transform, "Label");
      Set(channels, "prototype", prototype);
      Set(channels, "icons", icons);
      Set(channels, "moreButton", Button(channels.transform, "MoreButton", channels, nameof(channels.ButtonShowMore)).gameObject);
      Set(view, "instrumentButtons", channels);

      var metronome = Add<Metronome>(header.transform, "Metronome");
      Set(metronome, "rectTransform", Node(metronome.transform, "Needle").transform);
      // The curve runs from 0 at time 0 to 1 at time 1, with flat tangents at both keys.
      Set(metronome, "curve", new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(1f, 1f, 0f, 0f)));
      Set(view, "metronome", metronome);

      Set(view, "countdown", Countdown(t));
      Set(view, "volumesPopup", VolumePopup(t, icons));
      Set(view, "settingsPopup", SettingsPopup(t));
      Set(view, "songInfoPopup", SongInfoPopup(t));
      Set(view, "infoPopup", InfoPopup(t));
      // With false, the popup is named HelpPopup and IsKaraokeHelp stays false.
      Set(view, "helpPopup", HelpPopup(t, false));
      return view;
    }

    private static Countdown Countdown(Transform parent)
    {
      var countdown = Add<Countdown>(parent, "Countdown");
      Set(countdown, "numberLabel", Add<Text>(countdown.transform, "Number"));
      // The Button sits on the countdown object itself, so a click anywhere on it calls Skip.
      countdown.gameObject.AddComponent<Button>().onClick.AddPersistentListener(countdown, nameof(countdown.Skip));
      countdown.gameObject.SetActive(false);
      return countdown;
    }

    private static VolumePopup VolumePopup(Transform parent, Sprite[] icons)
    {
      var popup = Popup<VolumePopup>(parent, "VolumePopup");
      var scroll = Scroll(popup.transform, "Scroll");
      Set(popup, "scrollRect", scroll);
      // The sliders under Content are laid out side by side. The fitter on the scroll object is
      // pointed at that same Content.
      scroll.content.gameObject.AddComponent<HorizontalLayoutGroup>();
      var fitter = scroll.gameObject.AddComponent<CustomContentSizeFitter>();
      Set(fitter, "target", scroll.content);

      // This single slider under Content is the one stored as the popup's prototype at the end of
      // this method.
      var slider = Add<VolumeSlider>(scroll.content, "VolumeSlider");
      slider.Icons = icons;
      slider.IconTarget = Add<Image>(slider.transform, "Icon");
      slider.Label = Add<Text>(slider.transform, "Label");
      slider.muteButton = Toggle(slider.transform, "MuteButton", slider, nameof(slider.OnMuteButtonPressed));
      slider.soloButton = Toggle(slider.transform, "SoloButton", slider, nameof(slider.OnSoloButtonPressed));
      slider.PeakImage = Add<Image>(slider.transform, "Peak");
      // Each slider keeps a reference back to the popup that holds it.
      slider.popup = popup;
      slider.slider = Add<Slider>(slider.transform, "Slider");
      // The Handle Image becomes the Slider's target graphic.
      slider.slider.image = Add<Image>(slider.slider.transform, "Handle");
      // onValueChanged calls OnVolumeSliderValueChanged on every change. The SliderUp added next
      // calls OnVolumeSliderEndEdit through its OnEndEdit event.
      slider.slider.onValueChanged.AddPersistentListener(slider, nameof(VolumeSlider.OnVolumeSliderValueChanged));
      var up = slider.slider.gameObject.AddComponent<SliderUp>();
      Set(up, "slider", slider.slider);
      up.OnEndEdit.AddPersistentListener(slider, nameof(VolumeSlider.OnVolumeSliderEndEdit));
      Set(popup, "prototype", slider);
      return popup;
    }

    private static SettingsPopup SettingsPopup(Transform parent)
    {
      var popup = Popup<SettingsPopup>(parent, "SettingsPopup");
      Set(popup, "autoHide", Toggle(popup.transform, "AutoHide", popup, nameof(popup.ButtonAutoHide)));
      // Each index is passed to ButtonNotationStyle: Indian gives 0, Western 1 and None 2.
      Set(popup, "notationStyles", new[] { "Indian", "Western", "None" }.Select((n, i) => Toggle(popup.transform, n, popup, nameof(popup.ButtonNotationStyle), i)).ToArray());
      return popup;
    }

    private static SongInfoPopup SongInfoPopup(Transform parent)
    {
      var popup = Popup<SongInfoPopup>(parent, "SongInfoPopup");
      Set(popup, "AlbumCover", Add<RawImage>(popup.transform, "AlbumCover"));
      Set(popup, "DefaultCover", Add<Image>(popup.transform, "DefaultCover"));
      // Each of the seven names is used both as the child object's name and as the popup field
      // that gets its Text.
      foreach (var field in new[] { "SongName", "Lyricist", "Singer", "Movie", "MusicDirector", "Year", "TabCreator" })
        Set(popup, field, Add<Text>(popup.transform, field));
      return popup;
    }

    private static InfoPopup InfoPopup(Transform parent)
    {
      var popup = Popup<InfoPopup>(parent, "InfoPopup");
      var scroll = Scroll(popup.transform, "Scroll");
      Set(popup, "scrollRect", scroll);
      // The body Text sits inside the scroll content, so it scrolls with it.
      Set(popup, "bodyLabel", Add<Text>(scroll.content, "Body"));
      return popup;
    }

    private static HelpPopup HelpPopup(Transform parent, bool karaoke)
    {
      var popup = Popup<HelpPopup>(parent, karaoke ? "KaraokeHelpPopup" : "HelpPopup");
      popup.IsKaraokeHelp = karaoke;
      var pages = Add<CanvasGroup>(popup.transform, "Pages");
      Set(popup, "pagesGroup", pages);
      // Range(1, 3) gives Page1, Page2 and Page3, stored as GameObjects under the Pages group.
      Set(popup, "pages", Enumerable.Range(1, 3).Select(i => Node(pages.transform, "Page" + i)).ToArray());
      Set(popup, "pageCounterLabel", Add<Text>(popup.transform, "PageCounter"));
      Set(popup, "header", Add<HeaderAdjustment>(popup.transform, "Header").transform);
      return popup;
    }

    // ---------------------------------------------------------------- karaoke

    private static KaraokeView KaraokeView(Transform parent)
    {
      var view = Add<KaraokeView>(parent, "KaraokeView");
      var t = view.transform;
      Stretch(t);
      Set(view, "musicViewHider", Node(t, "MusicViewHider").transform);
      // The cast holds because Node always makes objects with a RectTransform. The one-element
      // array is the view's only header.
      Set(view, "headers", new[] { (RectTransform)Add<HeaderAdjustment>(t, "Header").transform });
      Set(view, "playPauseButton", Toggle(t, "PlayPauseButton", view, nameof(view.OnButtonPlayPause)));
      Set(view, "recordButton", Toggle(t, "RecordButton", view, nameof(view.OnButtonRecord)));
      Set(view, "offsetLabel", Add<Text>(t, "OffsetLabel"));
      Set(view, "reverbLabel", Add<Text>(t, "ReverbLabel"));
      Set(view, "withRecordingOnlyGroup", Add<CanvasGroup>(t, "WithRecordingOnly"));
      Set(view, "countdown", Countdown(t));
      Set(view, "helpPopup", HelpPopup(t, true));
      // Each effect is a fresh instance made in code, not an asset, and each array holds exactly
      // one.
      Set(view, "backingEffects", new AudioMixerEffect[] { ScriptableObject.CreateInstance<FastEqualizerEffect>() });
      Set(view, "voiceEffects", new AudioMixerEffect[] { ScriptableObject.CreateInstance<FastReverbEffect>() });

      var tracks = Add<KaraokeTracksView>(t, "Tracks");
      tracks.gameObject.AddComponent<VerticalLayoutGroup>();
      // The track item made under the tracks object is stored as the prototype, and the
      // VerticalLayoutGroup stacks rows under it.
      Set(tracks, "prototype", TrackItem(tracks.transform));
      Set(view, "tracksView", tracks);
      return view;
    }

    private static KaraokeTracksViewItem TrackItem(Transform parent)
    {
      var item = Add<KaraokeTracksViewItem>(parent, "TrackItem");
      ((RectTransform)item.transform).sizeDelta = new Vector2(600f, 100f);
      Set(item, "canvasGroup", item.gameObject.AddComponent<CanvasGroup>());

      var levels = Add<LevelsIndicator>(item.transform, "Levels");
      // The ten Segment Images are only children of the indicator; no Set names them.
      for (var i = 0; i < 10; i++) Add<Image>(levels.transform, "Segment" + i);
      Set(levels, "gray", Color.gray);
      Set(levels, "green", Color.green);
      Set(levels, "yellow", Color.yellow);
      Set(levels, "red", Color.red);
      Set(item, "levelsIndicator", levels);

      // Volume runs from 0 to 100, and pan from -100 to 100, so a centred pan is 0.
      Set(item, "volumeKnob", Knob(item.transform, "VolumeKnob", 0f, 100f, item, nameof(KaraokeTracksViewItem.OnVolumeKnobChanged), nameof(KaraokeTracksViewItem.OnVolumeKnobEditEnd)));
      Set(item, "panKnob", Knob(item.transform, "PanKnob", -100f, 100f, item, nameof(KaraokeTracksViewItem.OnPanKnobChanged), nameof(KaraokeTracksViewItem.OnPanKnobEditEnd)));

      var container = Node(item.transform, "WaveformContainer");
      var bounds = (RectTransform)Node(container.transform, "WaveformBounds").transform;
      // Bounds is stretched over the container, and the waveform is stretched over bounds, so all
      // three cover the same rectangle.
      Stretch(bounds);
      var waveform = Add<Waveform>(bounds, "Waveform");
      Stretch(waveform.transform);
      Set(waveform, "bounds", bounds);
      waveform.WaveformSprite = Placeholder("Waveform");
      waveform.BlankSprite = Placeholder("Blank");
      // The event object is made here so a persistent listener can be added to it.
      waveform.Seek = new Knob.FloatUnityEvent();
      waveform.Seek.AddPersistentListener(item, nameof(KaraokeTracksViewItem.OnWaveformSeek));
      Set(item, "waveformContainer", container);
      Set(item, "waveformBounds", bounds);
      Set(item, "waveform", waveform);
      // The marker is stored as its transform, but MarkerShadow as its GameObject.
      Set(item, "waveformMarker", Node(bounds, "Marker").transform);
      Set(item, "waveformMarkerShadow", Node(bounds, "MarkerShadow"));
      return item;
    }

    /// <summary>
    /// Builds a knob limited to the range min to max. Changed calls the target's changed method,
    /// and OnEditEnd calls its editEnd method, both by name.
    /// </summary>
    private static Knob Knob(Transform parent, string name, float min, float max, Component target, string changed, string editEnd)
    {
      var knob = Add<Knob>(parent, name);
      Set(knob, "label", Add<Text>(knob.transform, "Label"));
      Set(knob, "rotator", Node(knob.transform, "Rotator").transform);
      Set(knob, "minValue", min);
      Set(knob, "maxValue", max);
      knob.Changed = new Knob.FloatUnityEvent();
      knob.Changed.AddPersistentListener(target, changed);
      knob.OnEditEnd = new Knob.FloatUnityEvent();
      knob.OnEditEnd.AddPersistentListener(target, editEnd);
      return knob;
    }

    // ---------------------------------------------------------------- page

    private static PageView PageView(Transform parent)
    {
      var view = Add<PageView>(parent, "PageView");
      var t = view.transform;
      Stretch(t);
      Set(view, "headers", new[] { (RectTransform)Add<HeaderAdjustment>(t, "Header").transform });
      Set(view, "keySignatureLabel", Add<Text>(t, "KeySignatureLabel"));
      Set(view, "tempoLabel", Add<Text>(t, "TempoLabel"));
      Set(view, "watermarkLabel", Add<Text>(t, "WatermarkLabel"));
      Set(view, "playButton", Toggle(t, "PlayButton", view, nameof(view.OnPlayButtonPressed)));
      Set(view, "countdown", Countdown(t));

      var scroll = Scroll(t, "Scroll");
      scroll.gameObject.AddComponent<DimensionsChangeEvent>();
      Set(view, "scrollRect", scroll);
      var content = scroll.content;
      // Content hangs from the scroll view's top-left corner, so it grows down and to the right.
      content.anchorMin = content.anchorMax = content.pivot = new Vector2(0f, 1f);
      // The width leaves a 75-unit margin on each side of the score page. The score below is
      // placed at x = 75, so PageWidth + 75 + 75 = PageWidth + 150. The height is a fixed 4000.
      content.sizeDelta = new Vector2(ScoreView.PageWidth + 150f, 4000f);
      var tapped = content.gameObject.AddComponent<PageViewContent>();
      tapped.Tapped = new PageViewContent.Vector2UnityEvent();
      // The type name is written in full because, inside this class, PageView alone names the
      // builder method, not the type.
      tapped.Tapped.AddPersistentListener(view, nameof(Component_MnkPlayer.PageView.OnContentTapped));
      var score = Add<ScoreView>(content, "ScoreView");
      ((RectTransform)score.transform).anchorMin = ((RectTransform)score.transform).anchorMax = ((RectTransform)score.transform).pivot = new Vector2(0f, 1f);
      ((RectTransform)score.transform).anchoredPosition = new Vector2(75f, -150f);
      Set(view, "pageScoreView", score);
      Set(view, "loopRegionPrototype", Node(content, "LoopRegion").transform);
      var marker = (RectTransform)Node(content, "Marker").transform;
      marker.anchorMin = marker.anchorMax = new Vector2(0f, 1f);
      // The marker is a 4 by 100 bar anchored at Content's top-left corner.
      marker.sizeDelta = new Vector2(4f, 100f);
      Set(view, "marker", marker);

      // Made last, the stretched Hider covers every other part of the page view under uGUI's
      // sibling draw order.
      var hider = Add<Image>(t, "Hider");
      Stretch(hider.transform);
      Set(view, "hider", hider.gameObject);
      return view;
    }

    // ---------------------------------------------------------------- music view

    private static MusicView MusicViewPrefab(MusicFont font)
    {
      var root = Engine.NewPrefab("MusicView", typeof(RectTransform));
      Stretch(root.transform);
      // The strip's content is placed from the view's left edge.
      ((RectTransform)root.transform).pivot = new Vector2(0f, 0.5f);
      var view = root.AddComponent<MusicView>();
      // Each sprite component is added to the root, stored on the view and filled from the same
      // music font in one step.
      PlaceholderMusicViewSprites.Fill(view.ScoreSprites = root.AddComponent<ScoreSprites>(), font);
      PlaceholderMusicViewSprites.Fill(view.TabSprites = root.AddComponent<TabSprites>(), font);
      Set(view, "musicFont", font);
      var content = (RectTransform)Node(root.transform, "Content").transform;
      // Content's x is the left edge of the measures, which are placed from it ...
      content.anchorMin = content.anchorMax = content.pivot = new Vector2(0f, 0.5f);
      Set(view, "content", content);
      // DummyLines hangs from the root, not from Content, so it does not move with the measures.
      Set(view, "dummyLines", Node(root.transform, "DummyLines").transform);
      // The marker's x is a place among the measures: it moves with them.
      var marker = Node(content, "Marker").transform;
      Set(view, "marker", marker);
      // Both markers are children of the marker, so they move with it.
      Set(view, "smallMarker", Node(marker, "SmallMarker"));
      Set(view, "largeMarker", Node(marker, "LargeMarker"));
      Set(view, "tempoLabel", Add<Text>(root.transform, "TempoLabel"));
      Set(view, "keySignatureLabel", Add<Text>(root.transform, "KeySignatureLabel"));
      Set(view, "faderImage", Add<CanvasGroup>(root.transform, "Fader"));
      Set(view, "fadeCurve", new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(1f, 1f, 0f, 0f)));
      // ... and the score's measures hang from the score view's top-left corner, which sits at Content's.
      var scoreView = (RectTransform)Engine.NewPrefab("ScoreView", typeof(RectTransform), typeof(ScoreView)).transform;
      // Top-left anchoring makes the score view's corner coincide with Content's position.
      scoreView.anchorMin = scoreView.anchorMax = scoreView.pivot = new Vector2(0f, 1f);
      // This ScoreView is a separate root that is never parented here, so the fill at the end of
      // this method does not reach it.
      Set(view, "scoreViewPrefab", scoreView.GetComponent<ScoreView>());

      // The loop sits under Content, so its region and handles move with the measures. The three
      // names serve as both child names and field names.
      var loop = Add<MusicViewLoop>(content, "Loop");
      foreach (var field in new[] { "region", "startHandle", "endHandle" })
        Set(loop, field, Node(loop.transform, field).transform);

      // The measure prototypes hang from the root, not from Content. The score prototype also gets
      // parents for the Indian and Western note names.
      var score = Measure<MusicViewMeasureScore>(root.transform, "chordPrototype", "denominatorLabel", "numeratorLabel", "measureNumberLabel", "noteNamePrototype");
      Set(score, "indianNoteNamesParent", Node(score.transform, "IndianNoteNames"));
      Set(score, "westernNoteNamesParent", Node(score.transform, "WesternNoteNames"));
      Set(view, "sheetMeasurePrototype", score);
      Set(view, "tabMeasurePrototype", Measure<MusicViewMeasureTab>(root.transform, "chordPrototype", "denominatorLabel", "numeratorLabel", "measureNumberLabel", "tuningPrototype"));
      Set(view, "chordMeasurePrototype", Measure<MusicViewMeasureLyrics>(root.transform, "chordPrototype", "lyricsPrototype"));
      // This fill covers only this prefab's tree, since this root is not under the player root.
      SceneLoader.FillAndDeserialize(root.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToList());
      return view;
    }

    /// <summary>A measure prototype 100 high hanging from its left edge, with its labels.</summary>
    private static T Measure<T>(Transform parent, params string[] labels) where T : MusicViewMeasure
    {
      // The object is named after the type, for example MusicViewMeasureTab.
      var measure = Add<T>(parent, typeof(T).Name);
      var rect = (RectTransform)measure.transform;
      rect.anchorMin = rect.anchorMax = new Vector2(0f, 0.5f);
      // Anchored at the parent's left-middle point with a bottom-left pivot and a height of 100,
      // the measure's bottom edge lies on the parent's vertical centre line. At position 0 it
      // spans y = 0 to 100 above that line.
      rect.pivot = Vector2.zero;
      rect.sizeDelta = new Vector2(0f, 100f);
      foreach (var label in labels)
        Set(measure, label, Add<Text>(measure.transform, label));
      return measure;
    }

    // ---------------------------------------------------------------- dialogs

    private static InfoDialog InfoDialog(Transform parent)
    {
      var dialog = Popup<InfoDialog>(parent, "InfoDialog");
      foreach (var field in new[] { "titleLabel", "bodyLabel" })
        Set(dialog, field, Add<Text>(dialog.transform, field));
      // The button label Text is a child of the OK button, which calls ButtonPressed with no
      // argument.
      Set(dialog, "buttonLabel", Add<Text>(Button(dialog.transform, "OkButton", dialog, nameof(dialog.ButtonPressed)).transform, "buttonLabel"));
      return dialog;
    }

    private static QuestionDialog QuestionDialog(Transform parent)
    {
      var dialog = Popup<QuestionDialog>(parent, "QuestionDialog");
      foreach (var field in new[] { "titleLabel", "bodyLabel" })
        Set(dialog, field, Add<Text>(dialog.transform, field));
      // Yes passes true and No passes false to ButtonPressed. Both are non-null boxed values, so
      // both take the argument path in Button<T>.
      Set(dialog, "yesLabel", Add<Text>(Button(dialog.transform, "YesButton", dialog, nameof(dialog.ButtonPressed), true).transform, "yesLabel"));
      Set(dialog, "noLabel", Add<Text>(Button(dialog.transform, "NoButton", dialog, nameof(dialog.ButtonPressed), false).transform, "noLabel"));
      return dialog;
    }

    private static ProgressDialog ProgressDialog(Transform parent)
    {
      // Unlike the other dialogs, this one is built with Add, not Popup, so it gets no Animator;
      // it is only stretched and hidden.
      var dialog = Add<ProgressDialog>(parent, "ProgressDialog");
      Stretch(dialog.transform);
      foreach (var field in new[] { "titleLabel", "bodyLabel", "progressLabel" })
        Set(dialog, field, Add<Text>(dialog.transform, field));
      Set(dialog, "progressBar", Add<Image>(dialog.transform, "ProgressBar"));
      dialog.gameObject.SetActive(false);
      return dialog;
    }

    // ---------------------------------------------------------------- helpers

    /// <summary>A popup or dialog: hidden, stretched, with the Open and Close animations whose events call OnAnimationOpened/Closed.</summary>
    private static T Popup<T>(Transform parent, string name) where T : Component
    {
      var popup = Add<T>(parent, name);
      Stretch(popup.transform);
      // The controller holds the Open and Close clips, each of which calls its handler when it
      // ends.
      popup.gameObject.AddComponent<Animator>().runtimeAnimatorController =
        new RuntimeAnimatorController(Clip("Open", "OnAnimationOpened"), Clip("Close", "OnAnimationClosed"));
      popup.gameObject.SetActive(false);
      return popup;
    }

    private static AnimationClip Clip(string name, string endEvent)
    {
      var clip = new AnimationClip { name = name, length = 0.25f };
      // The event is placed at the clip's length, 0.25, so it fires at the end of the clip.
      clip.AddEvent(new AnimationEvent { time = clip.length, functionName = endEvent });
      return clip;
    }

    private static ScrollRect Scroll(Transform parent, string name)
    {
      var scroll = Add<ScrollRect>(parent, name);
      Stretch(scroll.transform);
      var viewport = (RectTransform)Node(scroll.transform, "Viewport").transform;
      Stretch(viewport);
      // Content is left unstretched; callers set its size, or a fitter does.
      var content = (RectTransform)Node(viewport, "Content").transform;
      scroll.viewport = viewport;
      scroll.content = content;
      return scroll;
    }

    private static ToggleButton Toggle(Transform parent, string name, Component target = null, string method = null, object argument = null)
    {
      var button = Button<ToggleButton>(parent, name, target, method, argument);
      // On and Off are empty child objects stored on the toggle.
      button.On = Node(button.transform, "On");
      button.Off = Node(button.transform, "Off");
      return button;
    }

    private static Button Button(Transform parent, string name, Component target, string method, object argument = null) =>
      Button<Button>(parent, name, target, method, argument);

    /// <summary>A button whose click calls target.method (with the fixed argument when one is given), as the prefab wires it.</summary>
    private static T Button<T>(Transform parent, string name, Component target, string method, object argument) where T : Button
    {
      var button = Add<T>(parent, name);
      button.gameObject.AddComponent<Image>();
      // A null target adds no listener at all. A null argument adds a listener with no argument,
      // so a fixed null argument can never be passed. Any non-null value, including 0 or false, is
      // passed as the listener's argument.
      if (target != null && argument == null) button.onClick.AddPersistentListener(target, method);
      else if (target != null) button.onClick.AddPersistentListener(target, method, argument);
      return button;
    }

    private static Sprite Placeholder(string name)
    {
      // A 64 by 64 texture shown in full, with its pivot at the centre.
      var sprite = Sprite.Create(new Texture2D(64, 64), new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
      sprite.name = name;
      return sprite;
    }

    /// <summary>A child object with a RectTransform, made in the prefab store so nothing wakes up.</summary>
    private static GameObject Node(Transform parent, string name)
    {
      var go = Engine.NewPrefab(name, typeof(RectTransform));
      // With false, the child keeps its local position, rotation and scale instead of keeping its
      // world placement.
      go.transform.SetParent(parent, false);
      return go;
    }

    private static T Add<T>(Transform parent, string name) where T : Component
    {
      var go = Node(parent, name);
      // An existing component of type T is returned rather than adding a second one; for example,
      // asking for a RectTransform returns the one Node already made.
      return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    internal static void Stretch(Transform transform)
    {
      var rect = (RectTransform)transform;
      rect.anchorMin = Vector2.zero;
      rect.anchorMax = Vector2.one;
      // Anchors at 0 and 1 with a zero sizeDelta make the rectangle fill its parent exactly. The
      // position is not reset.
      rect.sizeDelta = Vector2.zero;
    }
  }
}
