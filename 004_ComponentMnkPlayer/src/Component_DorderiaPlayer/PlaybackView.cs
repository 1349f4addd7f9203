/*
 * Drives the playback screen. Initialize wires up the controller, player and music-view callbacks.
 * Each header button press then becomes a change on controller.DalnodexPlayer or
 * controller.MusicView, refreshes the matching button or label, and is reported through
 * PlaybackEvents.Trigger. Button handlers go through HasSong, so they do nothing before Initialize
 * or while no song is loaded. The channel and mode fields together choose the viewer mode in
 * UpdateMusicView, and SongLoaded resets both fields and the header's labels for each new song.
 */
using JetBrains.Annotations;
using UnityEngine;
using Component_MnkPlayer;

namespace Component_DorderiaPlayer {
public class PlaybackView : MonoBehaviour {
    public enum Mode {
        Score,
        Tab,
        Lyrics
    }

    public enum LoopMode {
        Off,
        Selection,
        All
    }

    [SerializeField]
    public GameObject pageModeButton;

    // The flag that is checked before starting a countdown.
    [System.NonSerialized]
    public bool CountdownEnabled = true;

    /// <summary>
    /// Assigned by Initialize and null until then, which HasSong and ApplyHideKeyName check for.
    /// </summary>
    private PlaybackController controller;

    [SerializeField]
    private Countdown countdown;

    [SerializeField]
    private Fader fader;

    [SerializeField]
    private GameObject headerLeftBlocker;

    [SerializeField]
    private GameObject headerRight;

    [SerializeField]
    private HelpPopup helpPopup;

    [SerializeField]
    private GameObject infoButton;

    [SerializeField]
    private InfoPopup infoPopup;

    [SerializeField]
    private ChannelToggle instrumentButtons;

    /// <summary>
    /// Selected channel number, matched against ChannelNumber in controller.SongChannels;
    /// SongLoaded replaces it with the first song channel's number.
    /// </summary>
    private int channel = 4;

    [SerializeField]
    private GameObject loading;

    [SerializeField]
    private ToggleButton loopButton;

    [SerializeField]
    private UnityEngine.UI.Text loopLabel;

    [SerializeField]
    private Metronome metronome;

    [SerializeField]
    private ToggleButton metronomeButton;

    /// <summary>
    /// Holds a PlaybackView.Mode as an int (0 = Score, 1 = Tab, 2 = Lyrics), so it can be assigned
    /// straight to modeButtons.Index.
    /// </summary>
    private int mode = 0;

    [SerializeField]
    private ModeToggle modeButtons;

    [SerializeField]
    private ToggleButton playButton;

    [SerializeField]
    private ToggleButton recordButton;

    [SerializeField]
    private SettingsPopup settingsPopup;

    [SerializeField]
    private SongInfoPopup songInfoPopup;

    private Calrero.Data.SongPackage songPackage;

    [SerializeField]
    private UnityEngine.UI.Text speedLabel;

    [SerializeField]
    private UnityEngine.UI.Text transposeLabel;

    [SerializeField]
    private GameObject volumeButton;

    [SerializeField]
    private VolumePopup volumesPopup;

    /// <summary>
    /// The blocker is active only while the instrument panel is open (see
    /// OnInstrumentOpenedOrClosed), so a press on it closes that panel.
    /// </summary>
    [UsedImplicitly]
    public void ButtonHeaderLeftBlocker() {
        instrumentButtons.ClosePanel();
    }

    [UsedImplicitly]
    public void ButtonHelpPressed() {
        helpPopup.Show();
    }

    [UsedImplicitly]
    public void ButtonInfoPressed() {
        infoPopup.Show();
    }

    [UsedImplicitly]
    public void ButtonSettingsPressed() {
        settingsPopup.Show();
    }

    [UsedImplicitly]
    public void ButtonSongInfoPressed() {
        songInfoPopup.Show();
    }

    [UsedImplicitly]
    public void ButtonVolumePressed() {
        volumesPopup.Show();
    }

    /// <summary>
    /// Stops looping before stopping playback, so the loop state and button are back at off.
    /// CloseWithoutStop only zeroes the view's velocity and hides, leaving the player in its
    /// current state.
    /// </summary>
    public void Close() {
        controller.MusicView.ZeroVelocity();
        StopLooping();
        PlaybackStop();
        gameObject.SetActive(false);
    }

    public void CloseWithoutStop() {
        controller.MusicView.ZeroVelocity();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Offers the key to each popup in this fixed order and returns true at the first active one
    /// whose Escape handles it, so one press closes at most one popup. Returns false when none is
    /// open.
    /// </summary>
    public bool Escape() {
        if (songInfoPopup.gameObject.activeInHierarchy && songInfoPopup.Escape()) {
            return true;
        }
        if (helpPopup.gameObject.activeInHierarchy && helpPopup.Escape()) {
            return true;
        }
        if (volumesPopup.gameObject.activeInHierarchy && volumesPopup.Escape()) {
            return true;
        }
        if (settingsPopup.gameObject.activeInHierarchy && settingsPopup.Escape()) {
            return true;
        }
        if (infoPopup.gameObject.activeInHierarchy && infoPopup.Escape()) {
            return true;
        }
        if (countdown.gameObject.activeInHierarchy && countdown.Escape()) {
            return true;
        }
        return false;
    }

    public void FocusOnMarker() {
        controller.MusicView.FocusOnMarker();
    }

    /// <summary>
    /// Must run before any member that reads controller. Handlers are added as anonymous delegates,
    /// so calling this twice adds a second set. It ends with the loading overlay shown until
    /// SetLoading(false) is called.
    /// </summary>
    public void Initialize(PlaybackController controller) {
        this.controller = controller;
        this.controller.SetLoading += SetLoading;

        // At the end of a song the reported position is the measure count, not the player's
        // position; for example, a 48-measure song reports B = 48.
        this.controller.DalnodexPlayer.PlaybackEnded += delegate () {
            OnPlaybackEnded();
            int measureIndex = this.controller.MusicView.Notation.Song.Measures.Count;
            PlaybackEvents.Trigger(PlaybackEvents.Events.PlaybackState, new PlaybackEvents.Pair<bool, int>() { A = false, B = measureIndex });
        };
        this.controller.DalnodexPlayer.PlaybackLooped += delegate () {
            PlaybackEvents.Trigger(PlaybackEvents.Events.PlaybackLooped);
        };

        this.controller.MusicView.OnTapped += delegate () {
            Sounds.Tap();

            // The position is read after the tap, truncated to int, and reported only outside
            // karaoke mode.
            if (!this.controller.InKaraokeMode) {
                var value = (int)this.controller.DalnodexPlayer.CurrentPosition;
                PlaybackEvents.Trigger(PlaybackEvents.Events.Seek, value);
            }
        };

        // The bool argument is ignored; only the start and end measures are forwarded as a
        // LoopRange pair.
        this.controller.MusicView.LoopMeasure += delegate (bool value, int startMeasure, int endMeasure) {
            PlaybackEvents.Trigger(PlaybackEvents.Events.LoopRange, new PlaybackEvents.Pair<int, int>() { A = startMeasure, B = endMeasure } );
        };

        instrumentButtons.Initialize(this.controller);
        instrumentButtons.Pressed += OnInstrumentButtonPressed;
        instrumentButtons.Opened += delegate () { OnInstrumentOpenedOrClosed(true); };
        instrumentButtons.Closed += delegate () { OnInstrumentOpenedOrClosed(false); };

        modeButtons.Pressed += OnModeButtonPressed;

        fader.Initialize(this.controller);

        metronome.Initialize(this.controller);

        recordButton.SetToggle(true);

        settingsPopup.Initialize(this.controller);
        infoPopup.Initialize(this.controller);
        volumesPopup.Initialize(this.controller);
        // A null package sets every song-info field to N/A and shows the default cover until
        // SongLoaded supplies the real package.
        songInfoPopup.SetSongPackage(null);

        SetLoading(true);
    }

    public void OnInstrumentButtonPressed(int channel) {
        if (HasSong()) {
            Sounds.Tap();
            ChangeChannel(channel, true);

            PlaybackEvents.Trigger(PlaybackEvents.Events.Channel, this.channel);
        }
    }

    public void OnLoopButtonPressed() {
        if (HasSong()) {
            Sounds.Tap();
            ToggleLoop();
            // Read after ToggleLoop, so it reports the new mode; UpdateLoopButton derives the loop
            // label from the same IsLooping/IsLoopingAll test.
            LoopMode state = controller.DalnodexPlayer.IsLooping ? (controller.MusicView.IsLoopingAll ? LoopMode.All : LoopMode.Selection) : LoopMode.Off ;
            PlaybackEvents.Trigger(PlaybackEvents.Events.LoopMode, state);
        }
    }

    public void OnMetronomeButtonPressed() {
        if (HasSong()) {
            Sounds.Tap();
            ToggleMetronome();
            PlaybackEvents.Trigger(PlaybackEvents.Events.Metronome, controller.DalnodexPlayer.Metronome);
        }
    }

    public void OnModeButtonPressed(int mode) {
        if (HasSong()) {
            Sounds.Tap();
            // ChangeMode stores the int as given, and the event casts it back; for example, 2 is
            // reported as Mode.Lyrics.
            ChangeMode(mode, true);

            PlaybackEvents.Trigger(PlaybackEvents.Events.Mode, (PlaybackView.Mode)this.mode);
        }
    }

    [UsedImplicitly]
    public void OnPageButtonPressed() {
        if (HasSong()) {
            controller.OnPageButtonPressed();
        }
    }

    [UsedImplicitly]
    public void OnPlayButtonPressed() {
        if (!HasSong()) {
            return;
        }

        // Captured before any state change and sent in both branches.
        int value = (int)controller.DalnodexPlayer.CurrentPosition;

        if (!controller.DalnodexPlayer.IsPlaying) {
            // When starting, the PlaybackState event below is raised as soon as the countdown
            // begins. PlaybackPlay runs only when the countdown callback fires, or at once if
            // CountdownEnabled is false.
            controller.MusicView.FocusOnMarker();
            DoCountdown(PlaybackPlay);

            PlaybackEvents.Trigger(PlaybackEvents.Events.PlaybackState, new PlaybackEvents.Pair<bool, int>() { A = true, B = value });
        } else {
            PlaybackPause();
            // By this point PlaybackPause has called UpdatePlayButton, which sets Sounds.IsEnabled
            // back to true.
            Sounds.Tap();

            PlaybackEvents.Trigger(PlaybackEvents.Events.PlaybackState, new PlaybackEvents.Pair<bool, int>() { A = false, B = value });
        }
    }

    [UsedImplicitly]
    public void OnRecordButtonPressed() {
        if (HasSong()) {
            controller.OnRecordButtonPressed();
        }
    }

    [UsedImplicitly]
    public void OnStopButtonPressed() {
        if (HasSong()) {
            // Both values are read before PlaybackStop changes them. A stop during playback
            // reports the pre-stop position as a paused state; a stop while already halted reports
            // a Seek to wherever Stop left the player.
            var wasPlaying = controller.DalnodexPlayer.IsPlaying;
            int value = (int)controller.DalnodexPlayer.CurrentPosition;

            PlaybackStop();
            Sounds.Tap();

            if (wasPlaying) {
                PlaybackEvents.Trigger(PlaybackEvents.Events.PlaybackState, new PlaybackEvents.Pair<bool, int>() { A = false, B = value });
            } else {
                int pos = (int)controller.DalnodexPlayer.CurrentPosition;
                PlaybackEvents.Trigger(PlaybackEvents.Events.Seek, pos);
            }
        }
    }

    public void OnTempoButtonPressed(bool increase) {
        if (HasSong()) {
            float oldSpeed = controller.DalnodexPlayer.Speed;

            ChangeSpeed(increase);

            float newSpeed = controller.DalnodexPlayer.Speed;

            // At a limit the speed does not change, so no sound plays and no event is raised; for
            // example, at 1.5 an increase clamps back to 1.5. The event pairs the multiplier with
            // the effective tempo, for example 0.8 × 120 = 96.
            if (!Mathf.Approximately(oldSpeed, newSpeed)) {
                Sounds.Tap();
                PlaybackEvents.Trigger(PlaybackEvents.Events.Speed, new PlaybackEvents.Pair<float, float>() { A = controller.DalnodexPlayer.Speed, B = controller.DalnodexPlayer.Speed * controller.DalnodexPlayer.SongPlayer.Clock.Tempo });
            }
        }
    }

    public void OnTransposeButtonPressed(bool increase) {
        if (HasSong()) {
            var oldTranspose = controller.DalnodexPlayer.Transpose;

            ChangeTranspose(increase);

            // At +12 or -12, a further press in that direction leaves Transpose unchanged, so no
            // sound or event follows.
            if (oldTranspose != controller.DalnodexPlayer.Transpose) {
                Sounds.Tap();
                PlaybackEvents.Trigger(PlaybackEvents.Events.Transpose, controller.DalnodexPlayer.Transpose);
            }
        }
    }

    public void OnZoomButtonPressed() {
        if (HasSong()) {
            Sounds.Tap();
            ToggleZoom();

            PlaybackEvents.Trigger(PlaybackEvents.Events.Zoom, controller.MusicView.Zoom);
        }
    }

    /// <summary>
    /// Refreshes only the play button; the other labels keep the values set by SongLoaded or the
    /// last button press.
    /// </summary>
    public void Open() {
        gameObject.SetActive(true);

        UpdatePlayButton();
    }


    public void ResumeAutoScroll() {
        controller.MusicView.ResumeAutoScroll();
    }

    public void SetHelpHeaderHeight(float value) {
        helpPopup.HeaderHeight = value;
    }

    public void SetLoading(bool value) {
        loading.gameObject.SetActive(value);
    }

    public void SetSongInfoPopupTexture(Texture2D texture) {
        songInfoPopup.SetTexture(texture);
    }

    /// <summary>
    /// SongChannels must have at least one entry, because index 0 is read unconditionally below.
    /// The SongLoaded event is raised only for a non-null package and carries the measure count.
    /// </summary>
    public void SongLoaded(Calrero.Data.SongPackage songPackage) {
        this.songPackage = songPackage;
        songInfoPopup.SetSongPackage(songPackage);
        ApplyHideKeyName();

        infoButton.SetActive(songPackage != null && !string.IsNullOrEmpty(controller.ReadmeText));
        // Hidden here; the UpdateMusicView run by ChangeChannel below sets it again from
        // IsCurrentlyOnMusicXml.
        pageModeButton.SetActive(false);

        volumesPopup.SongLoaded();

        UpdatePlayButton();
        UpdateLoopButton();
        UpdateTransposeLabel();
        UpdateSpeedLabel();
        UpdateMetronomeButton();

        instrumentButtons.SongLoaded();

        // Resets the mode without redrawing. ChangeChannel then may replace that mode based on the
        // channel's notation, and redraws once.
        ChangeMode(0, false);

        ChangeChannel(controller.SongChannels[0].ChannelNumber, true);

        if (songPackage != null) {
            int endMeasureIndex = controller.MusicView.Notation.Song.Measures.Count;
            PlaybackEvents.Trigger(PlaybackEvents.Events.SongLoaded, endMeasureIndex);
        }
    }

    /// <summary>
    /// Looks up the channel's notation from the song's channels.
    /// </summary>
    /// <returns>Notation such as "Guitar", "Voice", "Keys", "Bass", or whatever is appropriate for channel.</returns>
    private static string GetNotationType(System.Collections.Generic.IList<Calrero.Data.SongData.Channel> channels, int channel) {
        // The first channel with a matching number and non-empty Notation wins; entries with an
        // empty Notation are skipped rather than ending the search.
        foreach (var c in channels) {
            if (c.ChannelNumber == channel && !string.IsNullOrEmpty(c.Notation)) {
                return c.Notation;
            }
        }

        // Default to Keys, which is compatible with all notes on the music view.
        return "Keys";
    }

    private void ApplyHideKeyName() {
        if (controller != null && controller.MusicView != null) {
            controller.MusicView.HideKeyName = controller.HideKeyName;
        }
    }

    /// <summary>
    /// Sets current instrument channel
    /// </summary>
    private void ChangeChannel(int channel, bool updateMusicView) {
        this.channel = channel;
        instrumentButtons.SetSelected(channel);

        // Channel 10 always forces Score. For other channels, Guitar or Bass notation picks Score
        // or Tab by controller.PreferScore, and any other notation picks Score. If the channel
        // number is not in SongChannels, the current mode is kept.
        if (controller != null) {
            if (channel == 10) {
                mode = 0;
                modeButtons.Index = mode;
            } else {
                var channelData = System.Linq.Enumerable.FirstOrDefault(controller.SongChannels, (e) => e.ChannelNumber == channel);
                if (channelData != null) {
                    switch (channelData.Notation) {
                        case "Guitar":
                        case "Bass":
                            if (controller.PreferScore) {
                                mode = (int)Mode.Score;
                            } else {
                                mode = (int)Mode.Tab;
                            }
                            break;
                        default:
                            mode = (int)Mode.Score;
                            break;
                    }
                    modeButtons.Index = mode;
                }
            }
        }

        if (updateMusicView) {
            UpdateMusicView();
        }
    }

    /// <summary>
    /// Sets current mode (score/tab/lyrics)
    /// </summary>
    private void ChangeMode(int mode, bool updateMusicView) {
        this.mode = mode;
        modeButtons.Index = mode;

        if (updateMusicView) {
            UpdateMusicView();
        }
    }

    private void ChangeSpeed(bool increase) {
        // Steps by 5 percentage points and clamps to 0.25..1.5. Rounding to hundredths keeps
        // repeated steps on exact values for the label and the change check; for example, 1.45 +
        // 0.05 gives 1.50, and 1.50 + 0.05 clamps back to 1.5.
        var speed = controller.DalnodexPlayer.Speed + (increase ? 0.05f : -0.05f);
        speed = Mathf.Clamp(speed, 0.25f, 1.5f);
        speed = Mathf.Round(speed * 100) / 100;
        controller.DalnodexPlayer.Speed = speed;

        UpdateSpeedLabel();
    }

    private void ChangeTranspose(bool increase) {
        var transpose = controller.DalnodexPlayer.Transpose + (increase ? 1 : -1);
        // Limited to one octave of semitones in each direction. The value is then read back from
        // the player, so MusicView gets what the player holds.
        transpose = Mathf.Clamp(transpose, -12, 12);
        controller.DalnodexPlayer.Transpose = transpose;
        controller.MusicView.SetTranspose(controller.DalnodexPlayer.Transpose);

        UpdateTransposeLabel();
    }

    private void DoCountdown(System.Action callback) {
        // With the countdown disabled, the callback runs at once. Otherwise the play button is
        // hidden for the countdown and restored just before the callback, so it cannot be pressed
        // mid-countdown. The meter comes from tick 0, while the tempo is taken at the current tick
        // and passed along with the current speed.
        if (!CountdownEnabled) {
            callback();
            return;
        }
        playButton.gameObject.SetActive(false);
        var startingTimeSignature = controller.MusicView.Notation.Song.GetTimeSignatureAt(0);
        var currentTempo = controller.MusicView.Notation.Song.GetTempoAt(controller.DalnodexPlayer.CurrentTick);
        var currentSpeed = controller.DalnodexPlayer.Speed;
        countdown.Begin(startingTimeSignature.Numerator, startingTimeSignature.Denominator, currentTempo, currentSpeed, delegate () {
            playButton.gameObject.SetActive(true);
            callback();
        });
    }

    private Component_MusicView.Viewer.MusicViewMode GetActualMusicViewMode(PlaybackView.Mode mode) {
        // Lyrics always maps to Lyrics. Tab maps to BassTab for Bass and to GuitarTab otherwise.
        // Score maps to GuitarScore for Guitar and VoiceT, BassScore for Bass, PianoBottom for
        // VoiceB, and plain Score for everything else. An out-of-range mode leaves this Score
        // default.
        Component_MusicView.Viewer.MusicViewMode result = Component_MusicView.Viewer.MusicViewMode.Score;

        string notationType = GetNotationType(controller.SongChannels, channel);
        if (notationType == "Guitar") {
            switch (mode) {
                case PlaybackView.Mode.Score:
                    result = Component_MusicView.Viewer.MusicViewMode.GuitarScore;
                    break;
                case PlaybackView.Mode.Tab:
                    result = Component_MusicView.Viewer.MusicViewMode.GuitarTab;
                    break;
                case PlaybackView.Mode.Lyrics:
                    result = Component_MusicView.Viewer.MusicViewMode.Lyrics;
                    break;
            }
        } else if (notationType == "Bass") {
            switch (mode) {
                case PlaybackView.Mode.Score:
                    result = Component_MusicView.Viewer.MusicViewMode.BassScore;
                    break;
                case PlaybackView.Mode.Tab:
                    result = Component_MusicView.Viewer.MusicViewMode.BassTab;
                    break;
                case PlaybackView.Mode.Lyrics:
                    result = Component_MusicView.Viewer.MusicViewMode.Lyrics;
                    break;
            }
        } else if (notationType.StartsWith("Voice")) {
            switch (mode) {
                case PlaybackView.Mode.Score:
                    if (notationType == "VoiceB") { // Voice Bass
                        result = Component_MusicView.Viewer.MusicViewMode.PianoBottom;
                    } else if (notationType == "VoiceT") { // Voice Treble
                        result = Component_MusicView.Viewer.MusicViewMode.GuitarScore;
                    } else { // Voice Melody and others
                        result = Component_MusicView.Viewer.MusicViewMode.Score;
                    }
                    break;
                case PlaybackView.Mode.Tab:
                    result = Component_MusicView.Viewer.MusicViewMode.GuitarTab;
                    break;
                case PlaybackView.Mode.Lyrics:
                    result = Component_MusicView.Viewer.MusicViewMode.Lyrics;
                    break;
            }
        } else {
            // Assume Keys or some unknown notation that is compatible with a piano.
            switch (mode) {
                case PlaybackView.Mode.Score:
                    result = Component_MusicView.Viewer.MusicViewMode.Score;
                    break;
                case PlaybackView.Mode.Tab:
                    result = Component_MusicView.Viewer.MusicViewMode.GuitarTab;
                    break;
                case PlaybackView.Mode.Lyrics:
                    result = Component_MusicView.Viewer.MusicViewMode.Lyrics;
                    break;
            }
        }

        return result;
    }

    private bool HasSong()
    {
        return controller != null && controller.DalnodexPlayer.Song != null;
    }

    /// <summary>
    /// While the panel is open, the blocker covers the header's left side and the right header and
    /// volume button are hidden; closing reverses all three.
    /// </summary>
    private void OnInstrumentOpenedOrClosed(bool opened) {
        headerLeftBlocker.SetActive(opened);
        headerRight.SetActive(!opened);
        volumeButton.SetActive(!opened);
    }

    /// <summary>
    /// Shared by the player's end callback and PlaybackStop; it only refreshes the play button and
    /// sound state.
    /// </summary>
    private void OnPlaybackEnded() {
        UpdatePlayButton();
    }

    private void PlaybackPause() {
        controller.DalnodexPlayer.Pause();
        UpdatePlayButton();
    }

    private void PlaybackPlay() {
        controller.DalnodexPlayer.Play();
        UpdatePlayButton();
    }

    private void PlaybackStop() {
        // Both the player and the music view are stopped, so the view's marker follows the player.
        controller.DalnodexPlayer.Stop();
        controller.MusicView.Stop();

        OnPlaybackEnded();
    }

    /// <summary>
    /// ToggleLoop cycles Off → Selection → All → Off. Loop-all needs one call to reach Off, and a
    /// selection loop needs two (Selection → All → Off).
    /// </summary>
    private void StopLooping() {
        if (!controller.DalnodexPlayer.IsLooping) {
            return;
        }

        if (controller.MusicView.IsLoopingAll) {
            ToggleLoop();
        } else {
            ToggleLoop();
            ToggleLoop();
        }
    }


    private void ToggleLoop() {
        if (controller.DalnodexPlayer.IsLooping) {
            if (controller.MusicView.IsLoopingAll) {
                controller.MusicView.StopLooping();
            } else {
                controller.MusicView.StartLoopingAll();
            }
        } else {
            // Starting a loop also stops playback. The other two steps in the cycle leave playback
            // running.
            controller.MusicView.StartLoopingMeasure();

            PlaybackStop();
        }
        UpdateLoopButton();
    }

    private void ToggleMetronome() {
        controller.DalnodexPlayer.Metronome = !controller.DalnodexPlayer.Metronome;
        // Persisted as 1 or 0 under the metronome key; Save writes it out immediately instead of
        // waiting for application exit.
        PlayerPrefs.SetInt("metronome", controller.DalnodexPlayer.Metronome ? 1 : 0);
        PlayerPrefs.Save();
        UpdateMetronomeButton();
    }

    private void ToggleZoom() {
        controller.MusicView.NextZoom();
        controller.MusicView.FocusOnMarker();
    }

    private void UpdateLoopButton() {
        loopButton.SetToggle(controller.DalnodexPlayer.IsLooping);
        loopLabel.text = controller.DalnodexPlayer.IsLooping ? (controller.MusicView.IsLoopingAll ? "LOOP ALL" : "LOOP SELECTION") : "LOOP OFF";
    }

    private void UpdateMetronomeButton() {
        metronomeButton.SetToggle(controller.DalnodexPlayer.Metronome);
    }

    private void UpdateMusicView() {
        // The mode is set before Show(channel), so the channel is displayed in the new mode. The
        // page button appears only when a package is loaded and the controller reports MusicXML
        // content.
        controller.MusicView.CurrentMode = GetActualMusicViewMode((PlaybackView.Mode)mode);
        controller.MusicView.Show(channel);
        pageModeButton.SetActive(songPackage != null && controller.IsCurrentlyOnMusicXml);

        Debug.Log("Channel: " + channel + " / Mode: " + controller.MusicView.CurrentMode);
    }

    private void UpdatePlayButton() {
        // The play toggle is on while the player is not playing; UI sounds are disabled during
        // playback and re-enabled once it halts.
        playButton.SetToggle(!controller.DalnodexPlayer.IsPlaying);
        Sounds.IsEnabled = !controller.DalnodexPlayer.IsPlaying;
    }

    private void UpdateSpeedLabel() {
        float speed = controller.DalnodexPlayer.Speed;
        // Converts the multiplier to a whole percentage (for example, 0.75 becomes 75%) and passes
        // the same value to MusicView.
        speedLabel.text = Mathf.RoundToInt(speed * 100) + "%";
        controller.MusicView.Speed = speed;
    }

    private void UpdateTransposeLabel() {
        transposeLabel.text = controller.DalnodexPlayer.Transpose.ToString();
    }
}
}
