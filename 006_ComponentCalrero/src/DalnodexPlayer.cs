/*
 * Unity component that wraps a SongPlayer, sending its audio through OnAudioFilterRead and
 * forwarding transport, looping and per-track mixer calls to it and its Synth. Initialize builds
 * the SongPlayer and must run before any other member is used, except the audio callback, which
 * checks for null. SongPlayer end and loop notifications only set flags, because they may arrive
 * off the main thread. Update then raises PlaybackEnded and PlaybackLooped on the main thread.
 * Processed is raised directly from the audio thread after each buffer.
 */
using System;
using System.Collections.Generic;
using Component_SongPlayer;
using UnityEngine;

namespace Component_Calrero
{
    public class DalnodexPlayer : MonoBehaviour
    {
        /// <summary>
        /// Read only when Initialize builds the SongPlayer, so a later change has no effect until
        /// it is called again.
        /// </summary>
        public int polyphony = 64;

        private Song song;

        private SongPlayer songPlayer;
        private bool triggerPlaybackEnded;
        private bool triggerPlaybackLooped;

        public event Action PlaybackEnded;

        public event Action PlaybackLooped;

        public event Action Processed;

        /// <summary>
        /// Falls back to 4 beats when no song is loaded.
        /// </summary>
        public int CurrentBeats => (int) (songPlayer.Song?.Timing.GetBeats((int) songPlayer.CurrentTick) ?? 4);

        public float CurrentPosition => songPlayer.Song?.Timing.GetPosition((int) songPlayer.CurrentTick) ?? 0f;

        public long CurrentTick => songPlayer.CurrentTick;

        public bool IsLooping => songPlayer.IsLooping;

        public bool IsPlaying => songPlayer.IsPlaying;

        public bool Metronome
        {
            get { return songPlayer.Synth.Metronome; }
            set { songPlayer.Synth.Metronome = value; }
        }

        public Song Song => song;

        public SongPlayer SongPlayer => songPlayer;

        public float Speed
        {
            get { return songPlayer.GetSpeed(); }
            set { songPlayer.SetSpeed(value); }
        }

        public Synth Synth => songPlayer.Synth;

        public int Transpose
        {
            get { return songPlayer.Synth.GetGlobalTranspose(); }
            set { songPlayer.Synth.SetGlobalTranspose(value); }
        }

        /// <summary>
        /// Returns the song's programs that the instrument bank reports it cannot load; an empty
        /// list means all are available.
        /// </summary>
        public List<BankProgramIndex> CheckForMissingInstruments(Song song)
        {
            var neededPrograms = song.Programs;
            var instrumentBank = songPlayer.Synth.InstrumentBank;

            var missingInstruments = new List<BankProgramIndex>();
            foreach (var neededProgram in neededPrograms)
            {
                if (!instrumentBank.CanLoadInstrument(neededProgram)) missingInstruments.Add(neededProgram);
            }

            return missingInstruments;
        }

        public bool GetAudible(int channel)
        {
            return songPlayer.Synth.GetTrackAudible(channel);
        }

        public bool GetMute(int channel)
        {
            return songPlayer.Synth.GetTrackMute(channel);
        }

        public float GetPeak(int channel)
        {
            return songPlayer.Synth.GetPeak(channel);
        }

        public bool GetSolo(int channel)
        {
            return songPlayer.Synth.GetTrackSolo(channel);
        }

        public float GetVolume(int channel)
        {
            return songPlayer.Synth.GetTrackVolume(channel);
        }

        /// <summary>
        /// Not guarded: a second call replaces the SongPlayer and its event hookups.
        /// </summary>
        public void Initialize(params InstrumentLoader[] loaders)
        {
            var samplingRate = AudioSettings.outputSampleRate;
            // Any speaker mode other than stereo is treated as mono.
            var channelsCount = AudioSettings.speakerMode == AudioSpeakerMode.Stereo ? 2 : 1;

            songPlayer = new SongPlayer(samplingRate, channelsCount, polyphony, loaders);

            // These handlers only set flags, and Update clears each flag before raising its event,
            // so one frame gives at most one event of each kind.
            songPlayer.PlaybackEnded += () => triggerPlaybackEnded = true;
            songPlayer.PlaybackLooped += () => triggerPlaybackLooped = true;
        }

        /// <summary>
        /// The song is kept here as well, so Song can return it without going through the player.
        /// </summary>
        public void LoadSong(Song song, Action<bool> callback = null)
        {
            this.song = song;
            songPlayer.LoadSong(this.song, callback);
        }

        public void Pause()
        {
            songPlayer.Pause();
        }

        public void Play()
        {
            songPlayer.Play();
        }

        public void RefreshLoaders()
        {
            songPlayer.Synth.InstrumentBank.RefreshLoaders();
        }

        public void Seek(long tick)
        {
            songPlayer.Seek(tick);
        }

        public void SetMute(int channel, bool value)
        {
            songPlayer.Synth.SetTrackMute(channel, value);
        }

        public void SetSolo(int channel, bool value)
        {
            songPlayer.Synth.SetTrackSolo(channel, value);
        }

        public void SetVolume(int channel, float value)
        {
            songPlayer.Synth.SetTrackVolume(channel, value);
        }

        public void StartLooping(long start, long end)
        {
            songPlayer.BeginLooping(start, end);
        }

        public void Stop()
        {
            songPlayer.Stop();
        }

        public void StopLooping()
        {
            songPlayer.StopLooping();
        }

        /// <summary>
        /// Runs on the audio thread. Unity's channels argument is ignored, since SongPlayer was
        /// given its own channel count in Initialize.
        /// </summary>
        private void OnAudioFilterRead(float[] data, int channels)
        {
            Process(data);
            Processed?.Invoke();
        }

        private void Process(float[] data)
        {
            // The guard lets audio flow before Initialize has run, leaving the buffer as it is.
            if (songPlayer != null) songPlayer.Process(data);
        }

        /// <summary>
        /// Polled each frame; events raised here come one frame after the audio thread set the flag
        /// at the latest.
        /// </summary>
        private void Update()
        {
            if (triggerPlaybackEnded)
            {
                triggerPlaybackEnded = false;
                PlaybackEnded?.Invoke();
            }

            if (triggerPlaybackLooped)
            {
                triggerPlaybackLooped = false;
                PlaybackLooped?.Invoke();
            }
        }
    }
}
