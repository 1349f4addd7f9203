using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Component_MusicView.Viewer;
using Component_Gakufu;
using Component_Calrero;
using Component_SongPlayer;
using System.IO;
using Component_DorderiaPlayer;

namespace Component_MnkPlayer
{
    /// <summary>
    /// Karaoke screen: owns the backing/vocal mixer layers, the count-in, microphone recording,
    /// vocal nudge, reverb and saving the mix. Initialize must run before Open, since every handler
    /// uses the cached controller references.
    /// </summary>
    public class KaraokeView : MonoBehaviour
    {
        /// <summary>
        /// Per-view instances of the serialized effect assets, so sample-rate and parameter changes
        /// never touch the shared assets.
        /// </summary>
        [NonSerialized]
        readonly List<AudioMixerEffect> backingEffectCopies = new List<AudioMixerEffect>();

        [NonSerialized]
        readonly List<AudioMixerEffect> voiceEffectCopies = new List<AudioMixerEffect>();

        AudioDataPlayer audioPlayer;

        [SerializeField]
        AudioMixerEffect[] backingEffects;

        PlaybackController controller;

        [SerializeField]
        Countdown countdown;

        [SerializeField]
        RectTransform[] headers;

        [SerializeField]
        HelpPopup helpPopup;

        bool isDirty;
        bool isOpen;
        bool isRecording;

        string latestRecordingPath;
        /// <summary>
        /// Static so it can still be read after the view closes; set only when a save starts.
        /// </summary>
        static public int LatestRecordingDuration = 0;

        public System.Action RequestGotoPlayback;

        DalnodexPlayer dalnodexPlayer;

        MusicView musicView;

        [SerializeField]
        RectTransform musicViewHider;

        [SerializeField]
        Text offsetLabel;

        [SerializeField]
        ToggleButton playPauseButton;

        [SerializeField]
        ToggleButton recordButton;

        [NonSerialized]
        FastReverbEffect reverbEffect;

        [NonSerialized]
        ReverbSize reverbSize = ReverbSize.Room;

        public enum ReverbSize
        {
            Off,
            Room,
            Stage,
            Hall,
            Count
        }

        [SerializeField]
        Text reverbLabel;

        [SerializeField]
        KaraokeTracksView tracksView;

        [SerializeField]
        AudioMixerEffect[] voiceEffects;

        public float HeaderHeight { set { foreach (var header in headers) header.sizeDelta = new Vector2(header.sizeDelta.x, value); } }

        public event Action<string> Share;

        float warmupDuration;
        float warmupStartTime;

        [SerializeField]
        CanvasGroup withRecordingOnlyGroup;

        /// <summary>
        /// Base vocal offset in seconds. The label and the stored nudge are measured relative to
        /// it, so a freshly recorded take shows 0 ms.
        /// </summary>
        const float DefaultOffset = -0.15f;
        float previousZoom = 0.75f;

        const string RecordingFileName = "recording.mp3";

        public static string LatestRecordingReverb;

        // Public interface

        public void Close()
        {
            // Close can run more than once. The guard keeps StopEverything and the music view
            // restore from running twice.
            if (isOpen)
            {
                // Perform the full close sequence only once
                isOpen = false;

                StopEverything();
                
                SetMusicViewState(isOpening: false);
                GC.Collect();
            }

            // This needs to be out of the 'if' block (May be active still even when closed)
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Always returns true. Open popups consume the escape first; otherwise the exit question
        /// is shown.
        /// </summary>
        public bool Escape()
        {
            if (helpPopup.gameObject.activeInHierarchy && helpPopup.Escape())
            {
                return true;
            }

            if (countdown.gameObject.activeInHierarchy && countdown.Escape())
            {
                return true;
            }

            OnBack();
            return true;
        }

        public void Initialize(PlaybackController controller)
        {
            this.controller = controller;

            // Cache references

            dalnodexPlayer = this.controller.DalnodexPlayer;
            audioPlayer = this.controller.AudioPlayer;
            musicView = this.controller.MusicView;

            // Create all audio effects needed

            foreach (var effect in backingEffects)
            {
                var copy = Instantiate(effect);

                copy.SetSamplerate(audioPlayer.Mixer.outputSampleRate);
                copy.MakeDirty();

                backingEffectCopies.Add(copy);
            }

            // If more than one voice effect is a FastReverbEffect, the last one found is the one
            // the reverb buttons drive.
            foreach (var effect in voiceEffects)
            {
                var copy = Instantiate(effect);

                copy.SetSamplerate(audioPlayer.Mixer.outputSampleRate);
                copy.MakeDirty();

                voiceEffectCopies.Add(copy);

                var reverb = copy as FastReverbEffect;

                if (reverb != null)
                {
                    reverbEffect = reverb;
                    reverbSize = ReverbSize.Room;

                    Debug.Log("Found reverb effect, storing a reference");

                    ApplyReverbSize(reverbSize);
                }
            }

            // The mixer's Finished event may come from the audio thread, so the handler work goes
            // through Dispatcher.Run.
            audioPlayer.Mixer.Finished += () =>
            {
                Dispatcher.Run(() =>
                {
                    Debug.Log("Finished playing");

                    // Read the measure before Stop, because stopping resets the layer position
                    // that this is computed from.
                    var currentMeasure = GetCurrentMeasure();

                    if (isRecording)
                    {
                        StopRecording(forced: false);
                        PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokeRecord, new PlaybackEvents.Pair<bool, int>() { A = false, B = currentMeasure });
                    }
                    else
                    {
                        PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokePlaybackState, new PlaybackEvents.Pair<bool, int>() { A = false, B = currentMeasure });
                    }

                    audioPlayer.Mixer.Stop();
                    musicView.Stop();

                    UpdatePlayPauseButton();
                });
            };

            tracksView.Initialize(audioPlayer.Mixer, () => isRecording, () => warmupDuration);

            tracksView.Seeked += (value) =>
            {
                musicView.FocusOnMarker();
                PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokeSeek, GetCurrentMeasure());
            };

            tracksView.AnyVolumeChanged += MakeDirty;

            // The music view also seeks in normal playback; only karaoke mode with a loaded song
            // should move the track slider.
            musicView.Seek += (tick) =>
            {
                if (!this.controller.InKaraokeMode)
                {
                    return;
                }

                if (dalnodexPlayer.Song == null)
                {
                    return;
                }

                float value = dalnodexPlayer.Song.Timing.GetNormalizedPositionFromTick(tick);
                tracksView.ChangeSeek(value);
            };
        }

        public void LessReverb()
        {
            if (reverbSize > ReverbSize.Off)
            {
                reverbSize--;
                ApplyReverbSize(reverbSize);

                PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokeReverb, reverbSize);

                Sounds.Tap();
            }
        }

        /// <summary>
        /// Stops at Hall; Count is only a sentinel and is never applied.
        /// </summary>
        public void MoreReberb()
        {
            if (reverbSize < ReverbSize.Hall)
            {
                reverbSize++;
                ApplyReverbSize(reverbSize);

                PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokeReverb, reverbSize);

                Sounds.Tap();
            }
        }

        public void OnBack()
        {
            controller.Question.Show("Stop Recording", "Do you want to exit recording mode? Unsaved progress will be lost.", (yes) =>
            {
                if (yes)
                {
                    ExitRecordingMode();
                }
            });
        }

        public void OnButtonNudge(float amount)
        {
            // A nudge only applies with exactly two layers: 0 is the backing track, 1 is the
            // vocal. Without a vocal layer the label is still refreshed and shows 0 ms.
            if (audioPlayer.Mixer.Layers.Count == 2)
            {
                // First layer is backing track, second layer is vocals

                audioPlayer.Mixer.Layers[1].OffsetInSeconds += amount;

                SaveNudge();

                MakeDirty();
            }

            var nudge = UpdateOffsetLabel();

            PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokeNudge, nudge);

            Sounds.Tap();
        }

        public void OnButtonPlayPause()
        {
            // Captured before Pause/Play, because the later StopRecording call changes
            // isRecording.
            var recording = isRecording;
            var currentMeasure = GetCurrentMeasure();

            if (audioPlayer.Mixer.IsPlaying)
            {
                audioPlayer.Mixer.Pause();

                if (!recording)
                {
                    PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokePlaybackState, new PlaybackEvents.Pair<bool, int>() { A = false, B = currentMeasure });
                }
            }
            else
            {
                audioPlayer.Mixer.Play();

                PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokePlaybackState, new PlaybackEvents.Pair<bool, int>() { A = true, B = currentMeasure });
            }

            UpdatePlayPauseButton();

            Sounds.Tap();

            if (recording)
            {
                // Oops, will show why on the Xiaomi Note2.. the mixer ThreadedRendererComponent jumps out of sync with this component and since recording forces the mixer to not ever be paused, this breaks the logic. This forces the mixer to stop

                StopRecording(forced: false);
                PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokeRecord, new PlaybackEvents.Pair<bool, int>() { A = false, B = currentMeasure });
            }
        }

        public void OnButtonRecord()
        {
            var currentMeasure = GetCurrentMeasure();

            if (isRecording)
            {
                StopRecording(forced: false);
                audioPlayer.Mixer.Pause();

                Sounds.Tap();

                PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokeRecord, new PlaybackEvents.Pair<bool, int>() { A = false, B = currentMeasure });
            }
            else
            {
                // More than one layer means a vocal take already exists, so ask before replacing
                // it. Either answer starts the same count-in path.
                if (audioPlayer.Mixer.Layers.Count > 1)
                {
                    // Prompt the user before overwriting an existing vocal recording

                    controller.Question.Show("Overwrite Recording", "You have already recorded a vocal track. Do you want to discard it?", (yes) =>
                    {
                        if (yes)
                        {
                            if (audioPlayer.Mixer.IsPlaying)
                            {
                                PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokePlaybackState, new PlaybackEvents.Pair<bool, int>() { A = false, B = currentMeasure });
                            }

                            StartCoroutine(StartRecordingAfterCountdown());

                            // Recording always restarts from the beginning, so measure 1 is
                            // reported instead of the current measure.
                            PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokeRecord, new PlaybackEvents.Pair<bool, int>() { A = true, B = 1});
                        }
                    });
                }
                else
                {
                    // No vocal recording, we're good to go

                    controller.Question.Show("Begin Recording", "The app will now access your microphone and start recording. Are you ready to rock?", (yes) =>
                    { 
                        if (yes)
                        {
                            if (audioPlayer.Mixer.IsPlaying)
                            {
                                PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokePlaybackState, new PlaybackEvents.Pair<bool, int>() { A = false, B = currentMeasure });
                            }

                            StartCoroutine(StartRecordingAfterCountdown());

                            PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokeRecord, new PlaybackEvents.Pair<bool, int>() { A = true, B = 1 });
                        }
                    });
                }
            }
        }

        public void OnButtonSave()
        {
            if (audioPlayer.Mixer.IsPlaying)
            {
                // Pause playback during popup
                audioPlayer.Mixer.Pause();
                UpdatePlayPauseButton();

                PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokePlaybackState, new PlaybackEvents.Pair<bool, int>() { A = false, B = GetCurrentMeasure() });
            }

            controller.Question.Show("Save Recording", "Do you want to save this recording?", (yes) =>
            {
                if (yes){
                    PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokeShare, null);

                    // Sharing twice immediately? No problem, since we have a place where the previously recorded file is saved, just share that but only if not dirty

                    if (!isDirty && latestRecordingPath != null && File.Exists(latestRecordingPath))
                    {
                        ShareRecording(latestRecordingPath);
                        return;
                    }

                    controller.Progress.Show("Saving recording...");

                    var path = Path.Combine(Application.persistentDataPath, RecordingFileName);

                    LatestRecordingReverb = reverbSize.ToString();
                    // Assumes the backing layer exists; the duration is truncated to whole
                    // seconds.
                    LatestRecordingDuration = (int)audioPlayer.Mixer.Layers[0].AudioData.Duration;
                    Karaoke.SaveMix(audioPlayer, path, (success, actualPath) =>
                    {
                        Debug.Log("SAVED SUCCESS....");
                        StartCoroutine(ContinueAfterDelay(1f, success, actualPath));

                    }, controller.Progress.SetProgressFromAnotherThread);
                }
            });
        }

        public void OnButtonStop()
        {
            var playing = audioPlayer.Mixer.IsPlaying;
            var currentMeasure = GetCurrentMeasure();

            audioPlayer.Mixer.Stop();
            musicView.Stop();

            UpdatePlayPauseButton();

            // Mixer.Stop above does not end a recording, so the microphone take is still processed
            // here.
            var recording = isRecording;

            if (recording)
            {
                StopRecording(forced: false);
                PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokeRecord, new PlaybackEvents.Pair<bool, int>() { A = false, B = currentMeasure });
            }

            Sounds.Tap();

            // Hack this is ambiguous and I don't want to split the event because then we'd trigger Playback Pause first and then some Stop event to match with the COMIT event - However the "not recording case is usually the genuine Stop click, clicking once when recording seems to be a very rare...

            if (!recording)
            {
                if (playing)
                {
                    PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokePlaybackState, new PlaybackEvents.Pair<bool, int>() { A = false, B = currentMeasure });
                } else
                {
                    // When stopped while already idle, the click acts as a rewind and is reported
                    // as a seek to measure 1.
                    PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokeSeek, 1);
                }
            }
        }

        public void Open()
        {
            isOpen = true;
            gameObject.SetActive(true);

            // Just opened a fresh view

            MakeDirty();

            // Switch the music view to suit the needs - NOTE: This is done first since this will normally have the effect of resetting the audio sequencer, which should come before attempting to load a backing track (though technically that waits for a background thread, might cause a race condition)

            SetMusicViewState(isOpening: true);

            // Coroutine: Basically in Android they introduced a new microphone permission system. We could be legacy but this seemed like a good thing, so before we start recording let's make sure the permission is granted

            StartCoroutine(EnsureMicrophoneCanBeUsed(() =>
                {
                    // Runs only when microphone permission is granted; otherwise the view exits
                    // karaoke mode.
                    LoadBackingTrack();
                    UpdatePlayPauseButton();
                }));
        }

        void ApplyReverbSize(ReverbSize size)
        {
            if (reverbEffect == null)
            {
                Debug.Log("No reverb effect found");
                return;
            }

            reverbLabel.text = size.ToString();

            var amount = 0f;

            switch (size)
            {
                case ReverbSize.Off: amount = 0; break;
                case ReverbSize.Room: amount = 0.25f; break;
                case ReverbSize.Stage: amount = 0.66f; break;
                case ReverbSize.Hall: amount = 1; break;
            }

            Debug.Log("Applying reverb amount: " + amount);

            // WET uses a 0 to 16 scale, so Room 0.25 gives 4, Stage 0.66 gives 10.56, and Hall
            // gives 16.
            reverbEffect.parameters.P_WET = amount * 16f; // WET is in 0...16 scale so this works... - Hard-wired value is lazy but equally this was never going to be anything else since it's a Fast Reverb implementation

            reverbEffect.MakeDirty();

            MakeDirty();
        }

        void ClearCurentVoiceTrack()
        {
            audioPlayer.Mixer.Stop();
            musicView.Stop();

            if (audioPlayer.Mixer.Layers.Count > 1)
            {
                audioPlayer.Mixer.RemoveAt(1);
                // Removing index 1 relies on the vocal always being the second layer.
                SetVoiceTrack(null);
            }
        }

        void DoCountdown(Action callback)
        {
            // The count-in uses the time signature of the first measure and the start tempo scaled
            // by the player speed.
            var timeSignature = musicView.Notation.Song.GetTimeSignatureAt(0);
            var noteValue = timeSignature.Numerator;
            var noteType = timeSignature.Denominator;
            var tempoAtStart = dalnodexPlayer.Song.TempoAtStart;
            var speedXAmount = dalnodexPlayer.Speed;

            countdown.Begin(noteValue, noteType, tempoAtStart, speedXAmount, callback);
        }

        IEnumerator EnsureMicrophoneCanBeUsed(Action callback)
        {
            if (!Application.HasUserAuthorization(UserAuthorization.Microphone))
            {
                // Show an "please wait" thing
                controller.Progress.Show("Requesting microphone access...");

                // Control returns after the permission dialog. The check below re-reads the
                // permission because the request may be denied.
                yield return Application.RequestUserAuthorization(UserAuthorization.Microphone);

                // Hide again
                controller.Progress.Hide();
            }

            if (!Application.HasUserAuthorization(UserAuthorization.Microphone))
            {
                // User doesn't want us to be able to record =(

                controller.Info.Show("Microphone Access Denied",
                    "Please enable microphone access for Manoké Stage on the Settings of your device, then try again.",
                    () => ExitRecordingMode());
            }
            else
            {
                // Action! (Do the next step)

                if (callback != null)
                {
                    callback();
                }
            }
        }

        void ExitRecordingMode()
        {
            if (RequestGotoPlayback != null)
            {
                RequestGotoPlayback();

                PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokeMode, false);
            }
        }

        int GetCurrentMeasure()
        {
            int tick;

            GetCurrentTick(out tick);

            // Clamped to the valid measure range 1..Measures.Count, because the timing position
            // can fall outside it at the song edges.
            return Mathf.Clamp((int)controller.DalnodexPlayer.Song.Timing.GetPosition(tick), 1, controller.MusicView.Notation.Song.Measures.Count);
        }

        bool GetCurrentTick(out int tick)
        {
            if (audioPlayer.Mixer.Layers.Count == 0)
            {
                tick = 0;
                return false;
            }

            // Fraction of the backing layer played so far, for example 22050 of 88200 samples
            // gives 0.25, which maps to a tick through song timing.
            float frac = (float)audioPlayer.Mixer.Layers[0].Position / audioPlayer.Mixer.Layers[0].AudioData.Length;

            tick = (int)dalnodexPlayer.Song.Timing.GetTickFromNormalizedPosition(frac);
            return true;
        }

        void LoadBackingTrack()
        {
            // Clear drops any vocal layer too, so the track views are reset before the
            // asynchronous build finishes.
            audioPlayer.Mixer.Clear();
            tracksView.SetBackingTrack(-1);

            SetVoiceTrack(null);

            controller.Progress.Show("Preparing backing track...");

            Karaoke.CreateBackingTrack(dalnodexPlayer, (data) =>
            {
                Karaoke.SetBackingTrack(audioPlayer, data, backingEffectCopies);
                tracksView.SetBackingTrack(0);

                musicView.SetDriver(() => audioPlayer.Mixer.IsPlaying, () =>
                {
                    int tick;

                    // Before the backing layer exists, the cursor stays at position 1.
                    return GetCurrentTick(out tick) ? dalnodexPlayer.Song.Timing.GetPosition(tick) : 1;
                }, () => MusicView.CursorCorrection.Karaoke);

                controller.Progress.Hide();
            }, controller.Progress.SetProgressFromAnotherThread);
        }

        /// <summary>
        /// Any change to the mix invalidates the saved file, so a later share renders again.
        /// </summary>
        void MakeDirty()
        {
            latestRecordingPath = null;

            isDirty = true;

            Debug.Log("Recording was made dirty");
        }

        void SetMusicViewState(bool isOpening)
        {
            if (isOpening)
            {
                // Store for later restore
                previousZoom = musicView.Zoom;

                // Set to the needs of karaoke mode

                musicView.Zoom = 1.2f;

                var rect = GetComponent<RectTransform>();

                var size = Mathf.Min(rect.rect.width, rect.rect.height);

                // The score is pushed down by a quarter of the view's shorter side.
                musicView.SetVerticalPosition(Mathf.FloorToInt(size / 4));

                var mainCanvas = musicView.GetComponentInParent<Canvas>().GetComponent<RectTransform>();
                var mainWidth = mainCanvas.rect.width;
                var canvasWidth = GetComponentInParent<Canvas>().GetComponent<RectTransform>().rect.width;

                // Convert the size of the left margin by first getting a much percentage of the screen it is on its local space. Compute that to the main screen

                var leftMoveCount = musicViewHider.rect.width * mainWidth / canvasWidth;

                // Remove a little bit extra just to avoid having the 
                musicView.SetLeftMargin(leftMoveCount - 10);

                musicView.FocusOnMarker();

                musicView.BackupDriver();

                // Subscribed on open and removed on close. The pairing matters because opening
                // twice without closing would add the handler twice.
                audioPlayer.Processed += musicView.OnAudioProcessed;

                controller.InKaraokeMode = true;
            }
            else
            {
                // Restore to the needs of main playback mode

                musicView.Zoom = previousZoom;

                musicView.SetLeftMargin(0);

                musicView.SetVerticalPosition(0);

                musicView.FocusOnMarker();

                audioPlayer.Processed -= musicView.OnAudioProcessed;

                musicView.RestoreDriver();

                controller.InKaraokeMode = false;
            }
        }

        void SetVoiceTrack(AudioMixer.Layer layer)
        {
            float fraction = 1;

            if (layer != null)
            {
                var songDuration = audioPlayer.Mixer.Layers[0].AudioData.Duration;

                // Width of the vocal bar relative to the song, capped at 1 when the take runs
                // longer than the backing.
                fraction = Mathf.Clamp01(layer.AudioData.Duration / songDuration);
            }

            tracksView.SetVoiceTrack(layer != null ? 1 : -1, warmupDuration, fraction);

            if (layer != null)
            {
                // Hack we need to refresh the offset label since it's now a valid operation

                UpdateOffsetLabel();
            }

            withRecordingOnlyGroup.gameObject.SetActive(layer != null);
        }

        void ShareRecording(string path)
        {
            if (Share != null)
            {
                Share(path);
            }
        }

        void StartPlayingAfterCountdown()
        {
            // No microphone connected but we still want the experience - Works like a charm! =)

            playPauseButton.gameObject.SetActive(false);

            DoCountdown(() =>
            {
                playPauseButton.gameObject.SetActive(true);
                audioPlayer.Mixer.Play();

                UpdatePlayPauseButton();
            });
        }

        IEnumerator StartRecordingAfterCountdown()
        {
            controller.Progress.Show("Connecting microphone...");

            // Warm up the audio device by keeping the microphone open before the countdown
            yield return new WaitForSeconds(0.3f);

            // NOTE: No effects, I bet they just add latency and will compound it TWICE (Once each for the mixer and the manoké audio processor)

            if (!DalnodexMicrophone.BeginRecording(Mathf.CeilToInt(audioPlayer.Mixer.Duration + 10)))
            {
                controller.Progress.Hide();

                // No microphone connected
                
                Debug.LogError("Failed to connect to microphone");

                yield break;
            }

            // Waits one frame after the microphone opens before hiding progress and resetting the
            // mixer.
            yield return null;

            controller.Progress.Hide();

            // Make sure the music view is good to use for this session

            musicView.IsInteractive = false;
            musicView.ForceMoveCameraToMarker = true;

            // Stop playing anything and dispose of any audio we're playing

            audioPlayer.Mixer.Stop();
            musicView.Stop();

            UpdatePlayPauseButton();

            ClearCurentVoiceTrack();

            warmupDuration = 0;
            // Timing starts here, before the count-in, so warmupDuration covers the count-in plus
            // any delay.
            warmupStartTime = Time.unscaledTime;

            playPauseButton.gameObject.SetActive(false);

            DoCountdown(() =>
            {   
                playPauseButton.gameObject.SetActive(true);

                // This philosophical bug is the following: The microphone begins to output audio as soon as it is connected, normally the artifacts come from before we actually want to start playing - To solve this, we measure the time elapsed between starting recording and having begun recording, subtract time for that many seconds from our target sync offset, this seems to do the trick

                warmupDuration = Time.unscaledTime - warmupStartTime;

                // This fixes the offset miracously

                isRecording = true;
                MakeDirty();

                tracksView.ShowRecordingShadow(true);

                audioPlayer.Mixer.Play();
                UpdatePlayPauseButton();                
            });
        }

        void StopEverything()
        {
            var currentMeasure = GetCurrentMeasure();

            if (isRecording)
            {
                StopRecording(forced: true);
                PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokeRecord, new PlaybackEvents.Pair<bool, int>(){ A = false, B = currentMeasure });
            }
            else if (audioPlayer.Mixer.IsPlaying)
            {
                PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokePlaybackState, new PlaybackEvents.Pair<bool, int>() { A = false, B = currentMeasure });
            }

            audioPlayer.Mixer.Stop();
            audioPlayer.Mixer.Clear();
            musicView.Stop();

            UpdatePlayPauseButton();

            tracksView.SetBackingTrack(-1);
            tracksView.SetVoiceTrack(-1);
        }

        /// <summary>
        /// End recording using a delay (just to provide natural e.g. completion of the last word), this call also converts the recording to a usable clip and injects it into the mix (replacing whatever clip it had before)
        /// </summary>
        /// <param name="middleCallback">Callback for the moment where we finished recording and started processing the recording</param>
        /// <param name="endCallback">Callback for when we're done everything; this is a convinience since so the logic of StopRecording() looks linear (no weird closures)</param>
        /// <returns></returns>
        IEnumerator StopMicrophoneRecording(Action middleCallback, Action endCallback)
        {
            controller.Progress.Show("Processing recording...");

            var timer = 0f;
            
            // About one second of extra capture so the last word is not cut off, with progress
            // shown meanwhile.
            while ( timer < 1 )
            {
                controller.Progress.SetProgress(timer / 1);
                timer += Time.deltaTime;

                yield return null;
            }

            if (middleCallback != null)
            {
                middleCallback();
            }

            controller.Progress.SetProgress(1);
            controller.Progress.Hide();

            if (endCallback != null)
            {
                endCallback();
            }
        }

        void StopRecording(bool forced)
        {
            Action middleCallback = () =>
            {
                var recording = DalnodexMicrophone.EndRecording();

                GC.Collect();

                Karaoke.SetVocalTrack(audioPlayer, recording, voiceEffectCopies);
                // Must run before LoadNudge, because the stored nudge is added on top of this base
                // offset.
                audioPlayer.Mixer.Layers[1].OffsetInSeconds = DefaultOffset - warmupDuration;

                // Load stored nudge value (hack to make it user-stored for now)

                LoadNudge();

                SetVoiceTrack(audioPlayer.Mixer.Layers[1]);

                UpdatePlayPauseButton();
            };

            Action endCallback = () =>
            {
                // Done with all the logic, no need for the delay anymore here

                isRecording = false;

                // Turn off visual hints
                tracksView.ShowRecordingShadow(false);

                musicView.IsInteractive = true;
                musicView.ForceMoveCameraToMarker = false;

                UpdateRecordButton();

                // Auto stop playback (because of the hack we did in the beginning to ensure the mixer keeps playing even when recording)

                audioPlayer.Mixer.Stop();
                musicView.Stop();
            };

            // The microphone may already be stopped, e.g. when Finished and a button both end the
            // take. In that case only the UI state is reset.
            if (DalnodexMicrophone.IsRecording())  // We can get a redundant EndRecording call when the song finishes recording automatically
            {
                if (forced)
                {
                    // Forced stops, such as closing, skip the one-second delay and process the
                    // take immediately.
                    middleCallback();
                    endCallback();
                }
                else
                {
                    StartCoroutine(StopMicrophoneRecording(middleCallback, endCallback));
                }
            }
            else
            {
                endCallback();
            }
        }

        int UpdateOffsetLabel()
        {
            if (audioPlayer.Mixer.Layers.Count != 2)
            {
                offsetLabel.text = "0 ms";
                return 0;
            }

            // Shows the user nudge only: the base offset and warmup are removed, e.g. offset -0.35
            // s with 0.2 s warmup gives 0 ms.
            int offset = Mathf.RoundToInt((((float)audioPlayer.Mixer.Layers[1].OffsetInSeconds + warmupDuration) - DefaultOffset) * 1000);
            offsetLabel.text = offset + " ms";
            
            return offset;
        }

        void UpdatePlayPauseButton()
        {
            // Swith the UI to reflect possible changes

            playPauseButton.SetToggle(!audioPlayer.Mixer.IsPlaying);

            // UI tap sounds are muted while audio plays.
            Sounds.IsEnabled = !audioPlayer.Mixer.IsPlaying;
        }

        void UpdateRecordButton()
        {
            // Switch the UI to reflect possible changes

            recordButton.SetToggle(!isRecording);
        }

        IEnumerator ContinueAfterDelay(float t, bool success, string actualPath)
        {
            Sounds.Tap();
            yield return new WaitForSeconds(t);

            if (success)
            {
                latestRecordingPath = actualPath;
                isDirty = false;

                Debug.Log("Song saved to " + actualPath);

                ShareRecording(actualPath);
            }
            else
            {
                MakeDirty();

                Debug.LogError("Error saving recording");
            }

            controller.Progress.Hide();
        }

        void LoadNudge()
        {
            if ( audioPlayer.Mixer.Layers.Count == 2 )
            {
                if (PlayerPrefs.HasKey("nudge"))
                {
                    // The stored value is in milliseconds and is added to the offset just set from
                    // DefaultOffset and warmup.
                    var amount = PlayerPrefs.GetInt("nudge") / 1000f;

                    audioPlayer.Mixer.Layers[1].OffsetInSeconds += amount;
                }
            }
        }

        void SaveNudge()
        {
            if (audioPlayer.Mixer.Layers.Count == 2)
            {
                // Uses the same formula as the label, so the stored nudge survives a different
                // warmup on the next take.
                int offset = Mathf.RoundToInt((((float)audioPlayer.Mixer.Layers[1].OffsetInSeconds + warmupDuration) - DefaultOffset) * 1000);

                PlayerPrefs.SetInt("nudge", offset);
                PlayerPrefs.Save();
            }
        }
    }
}
