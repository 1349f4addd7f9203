using System;
using System.Threading;
using Component_SongPlayer;
using UnityEngine;
using Synth = Component_SongPlayer.Synth;

namespace Component_Calrero
{
    /// <summary>
    /// Render audio to be saved in real time.
    /// </summary>
    public static class DalnodexRenderer
    {
        /// <summary>
        /// Render is the process of converting a sequence of MIDI messages into sound or audio samples.
        /// This method will create a new <see cref="SongPlayer"/> and <see cref="Synth"/> object to perform the render.
        /// </summary>
        /// <param name="player">The <see cref="DalnodexPlayer"/> to render with its preferences.</param>
        /// <param name="sampleRate">The sample rate for the <see cref="DalnodexPlayer"/> rendering.</param>
        /// <param name="callback">The callback to be executed after render operation is done.
        /// Returns the rendered audio data as an output <see cref="AudioData"/>.</param>
        /// <param name="progress">The real time progress for the saving operation.</param>
        public static void Render(this DalnodexPlayer player, int sampleRate, Action<AudioData> callback, Action<float> progress = null)
        {
            Render(sampleRate, player.Synth, player.Song, player.Speed, callback, progress);
        }

        /// <summary>
        /// Render is the process of converting a <see cref="AudioDataPlayer"/> samples in real-time into an audio data.
        /// This method will create a new <see cref="AudioMixer"/> to perform the render.
        /// </summary>
        /// <param name="player">The <see cref="AudioDataPlayer"/> to render with its preferences.</param>
        /// <param name="callback">The callback to be executed after render operation is done.
        /// Returns the rendered audio data as an output <see cref="AudioData"/>.</param>
        /// <param name="progress">The real time progress for the saving operation.</param>
        public static void Render(this AudioDataPlayer player, Action<AudioData> callback, Action<float> progress = null)
        {
            Render(player.Mixer, callback, progress);
        }

        /// <summary>
        /// Render is the process of converting a sequence of MIDI messages into sound or audio samples.
        /// </summary>
        /// <remark>
        /// This render method is separated from the extension method to improve unit testing.
        /// For example, with smaller dependencies on many classes by replacing some parameters
        /// from the <see cref="DalnodexPlayer"/> and <see cref="AudioDataPlayer"/>.
        /// </remark>
        /// <param name="sampleRate">The sample rate for the <see cref="DalnodexPlayer"/> rendering.</param>
        /// <param name="synth">The synthesizer to be used for rendering the song..</param>
        /// <param name="song">The song to be rendered.</param>
        /// <param name="speed">The speed at which the song should be rendered.</param>
        /// <param name="callback">The callback to be executed after render operation is done.
        /// Returns the rendered audio data as an output <see cref="AudioData"/>.</param>
        /// <param name="progress">The real time progress for the saving operation.</param>
        public static void Render(int sampleRate, Synth synth, Song song, float speed, Action<AudioData> callback, Action<float> progress = null)
        {
            // A separate engine and synth copy let the render run off-thread without touching the
            // live player's state.
            AudioEngine engine = new AudioEngine(sampleRate, 2);
            Synth copyOfSynth = new Synth(engine, synth);
            SongPlayer songPlayer = new SongPlayer(engine, copyOfSynth);

            songPlayer.SetSpeed(speed);

            if (progress == null)
                progress = EmptyProgress;

            // Rendering starts only once the song has loaded; the success flag is not checked.
            songPlayer.LoadSong(song, success =>
            {
                Thread thread = new Thread(() =>
                {
                    // Duration times rate times 2 gives interleaved stereo samples: 10 s at 44100
                    // Hz is 882000 shorts.
                    int length = (int)(songPlayer.Song.Timing.CalculateDuration(songPlayer.Clock.Speed) * sampleRate * 2);
                    // The buffer is sized at twice the sample count, but only the first length
                    // shorts are rendered.
                    int size = length * 2;
                    ByteShortArray values = new ByteShortArray(size);
                    MemoryDebug.PrintAudioBufferInfo("SongPlayer render", values.ShortsLength, 2, sampleRate, 16);
                    songPlayer.Play();

                    const int delta = 2048;
                    progress(0.0f);
                    for (int i = 0; i < length;)
                    {
                        songPlayer.ProcessPcm(values.Shorts, values.ShortsLength, i, delta);
                        i += delta;
                        float percentage = (float)i / length;
                        // Progress stops 5% short during the loop so 1.0 is reported only once the
                        // result is built.
                        progress(Mathf.Clamp01(percentage - 0.05f));
                    }

                    AudioData audioData = new AudioData(values, 2, sampleRate);
                    progress(1.0f);

                    // The callback runs on the render thread, so Unity objects cannot be touched
                    // inside it without moving back to the main thread.
                    callback(audioData);
                });
                thread.Start();
            });
        }

        /// <summary>
        /// Render is the process of converting a <see cref="AudioDataPlayer"/> samples in real-time into an audio data.
        /// </summary>
        /// <remark>
        /// This render method is separated from the extension method to improve unit testing.
        /// For example, with smaller dependencies on many classes by replacing some parameters
        /// from the <see cref="DalnodexPlayer"/> and <see cref="AudioDataPlayer"/>.
        /// </remark>
        /// <param name="mixer">The <see cref="AudioMixer"/> to mix the audio data players from <see cref="AudioDataPlayer"/>.</param>
        /// <param name="callback">The callback to be executed after render operation is done.
        /// Returns the rendered audio data as an output <see cref="AudioData"/>.</param>
        /// <param name="progress">The real time progress for the saving operation.</param>
        public static void Render(AudioMixer mixer, Action<AudioData> callback, Action<float> progress = null)
        {
            int sampleRate = mixer.outputSampleRate;
            // Rendering a clone leaves the live mixer's positions, effects and playback state
            // unaffected.
            AudioMixer newMixer = mixer.Clone();

            if (progress == null)
                progress = EmptyProgress;

            Thread thread = new Thread(() =>
            {
                // Length comes from the layer that ends last, its offset counted, so an empty
                // mixer renders empty audio.
                double maxDuration = 0.0;
                foreach (var layer in newMixer.Layers)
                    if (layer.AudioData.Duration + layer.OffsetInSeconds > maxDuration)
                        maxDuration = layer.AudioData.Duration + layer.OffsetInSeconds;
                int length = (int)(maxDuration * sampleRate * 2);
                int size = length * 2;
                ByteShortArray values = new ByteShortArray(size);
                MemoryDebug.PrintAudioBufferInfo("AudioMixer render", values.ShortsLength, 2, sampleRate, 16);
                // Stop pauses and seeks to the start, and Play resets effects, so the clone
                // renders from the beginning whatever state it was copied in.
                newMixer.Stop();
                newMixer.Seek(0.0f);
                newMixer.Play();

                const int delta = 2048;
                progress(0.0f);
                for (int i = 0; i < length;)
                {
                    newMixer.ProcessPcm(values.Shorts, values.ShortsLength, i, delta);
                    i += delta;
                    float percentage = (float)i / length;
                    progress(Mathf.Clamp01(percentage - 0.05f));
                }

                AudioData audioData = new AudioData(values, 2, sampleRate);
                progress(1.0f);

                callback(audioData);
            });
            thread.Start();
        }

        /// <summary>
        /// An empty operation to represent the progress place holder of the render method.
        /// </summary>
        /// <param name="value">The value of the real time progress for the saving operation.</param>
        private static void EmptyProgress(float value)
        {
        }
    }
}
