/*
 * Static helpers for karaoke audio: render a song into a backing track, render a mix and save it
 * as MP3 or WAV, and set up the mixer layers, with the backing track on layer 0 and the vocal on
 * layer 1. Render results reach the callbacks through Dispatcher.Run, so they arrive in a later
 * main-thread Update, and Dispatcher.Create must have run. GC.Collect calls between stages let the
 * large audio buffers be freed.
 */
using System;
using System.Collections.Generic;
using Component_MP3;
using Component_Calrero;
using UnityEngine;

namespace Component_MnkPlayer
{
    public static class Karaoke
    {
        public static void CreateBackingTrack(DalnodexPlayer player, Action<AudioData> callback,
            Action<float> progress = null)
        {
            // With no song loaded it only logs, and neither the callback nor progress is called.
            if (player.Song == null)
            {
                Debug.Log("No song loaded");
                return;
            }

            int outputSampleRate = AudioSettings.outputSampleRate;
            GC.Collect();

            DalnodexRenderer.Render(player, outputSampleRate, audioData =>
            {
                GC.Collect();

                Dispatcher.Run(() =>
                {
                    callback(audioData);
                    GC.Collect();
                });
            }, t => { progress?.Invoke(t); });
        }

        public static void SaveMix(AudioDataPlayer player, string path, Action<bool, string> callback,
            Action<float> progress = null)
        {
            GC.Collect();

            DalnodexRenderer.Render(player, audioData =>
            {
                GC.Collect();

                try
                {
                    bool success;
                    if (MP3Encoder.Available)
                    {
                        // Progress is split 60/40. Rendering maps 0..1 to 0..0.6 and encoding maps
                        // it to 0.6..1, so rendering at 0.5 reports 0.3 and encoding at 0.5
                        // reports 0.8.
                        success = MP3Encoder.Encode(path, audioData.Data.Bytes, audioData.Data.BytesLength,
                            audioData.Channels, audioData.SampleRate, tt => { progress?.Invoke(tt * 0.4f + 0.6f); });
                    }
                    else
                    {
                        // Without an MP3 encoder every ".mp3" in the path becomes ".wav", and the
                        // callback receives this changed path.
                        path = path.Replace(".mp3", ".wav");
                        audioData.ToWave(path);
                        success = true;
                    }

                    // Drops the reference to the rendered buffer so the following collection can
                    // reclaim it.
                    audioData = null;
                    GC.Collect();

                    Dispatcher.Run(() => { callback(success, path); });
                }
                catch (Exception e)
                {
                    // On any exception the error is logged and the callback gets false and a null
                    // path, both on the main thread.
                    Dispatcher.Run(() =>
                    {
                        Debug.LogError(e.Message);
                        callback(false, null);
                        GC.Collect();
                    });
                }
            }, t => { progress?.Invoke(t * 0.6f); });
        }

        public static void SetBackingTrack(AudioDataPlayer audioPlayer, AudioData backingTrack,
            IEnumerable<AudioMixerEffect> backingEffects)
        {
            AudioMixer mixer = audioPlayer.Mixer;
            // Volume and pan of the current layer 0 carry over to the new backing track; with no
            // layers they default to 1 and 0. Clear also removes any vocal layer and the old
            // effects.
            float v = mixer.Layers.Count > 0 ? mixer.Layers[0].Volume : 1f;
            float p = mixer.Layers.Count > 0 ? mixer.Layers[0].Pan : 0f;
            mixer.Stop();
            mixer.Clear();
            mixer.Add(backingTrack);
            mixer.Layers[0].Volume = v;
            mixer.Layers[0].Pan = p;

            foreach (AudioMixerEffect effect in backingEffects)
            {
                mixer.Layers[0].Effects.Add(effect);
            }
        }

        public static void SetVocalTrack(AudioDataPlayer audioPlayer, AudioData vocalTrack,
            IEnumerable<AudioMixerEffect> voiceEffects)
        {
            AudioMixer mixer = audioPlayer.Mixer;

            if (mixer.Layers.Count == 0)
            {
                Debug.Log("No backing track set");
                return;
            }


            // Layer 0's audio, effects, volume and pan are saved before Clear, then rebuilt as
            // layer 0 so the backing track survives. The vocal takes layer 1 with the old layer 1
            // volume and pan, or 1 and 0 if there was none.
            float v0 = mixer.Layers.Count > 0 ? mixer.Layers[0].Volume : 1f;
            float v1 = mixer.Layers.Count > 1 ? mixer.Layers[1].Volume : 1f;
            float p0 = mixer.Layers.Count > 0 ? mixer.Layers[0].Pan : 0f;
            float p1 = mixer.Layers.Count > 1 ? mixer.Layers[1].Pan : 0f;
            AudioData audioData = mixer.Layers[0].AudioData;
            List<IAudioMixerEffect> effects = mixer.Layers[0].Effects;
            
            mixer.Stop();
            mixer.Clear();
            mixer.Add(audioData);
            mixer.Layers[0].Volume = v0;
            mixer.Layers[0].Pan = p0;

            foreach (IAudioMixerEffect effect in effects)
            {
                mixer.Layers[0].Effects.Add(effect);
            }

            mixer.Add(vocalTrack);
            mixer.Layers[1].Volume = v1;
            mixer.Layers[1].Pan = p1;

            foreach (AudioMixerEffect effect in voiceEffects)
            {
                mixer.Layers[1].Effects.Add(effect);
            }
        }
    }
}
