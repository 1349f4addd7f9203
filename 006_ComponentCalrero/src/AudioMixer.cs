using System;
using System.Collections.Generic;
using UnityEngine;

namespace Component_Calrero
{
    /// <summary>
    /// Represents a mixer for multiple audio layers, providing functionality for mixing, processing, and managing audio playback.
    /// </summary>
    public class AudioMixer
    {
        /// <summary>
        /// The output sample rate of the mixer.
        /// </summary>
        public readonly int outputSampleRate;

        /// <summary>
        /// Provide input a buffer for audio effect processing.
        /// </summary>
        private float[] input;

        /// <summary>
        /// Indicates whether the mixer is currently playing.
        /// </summary>
        private bool isPlaying;

        /// <summary>
        /// Provide output a buffer for audio effect processing.
        /// </summary>
        private float[] output;

        /// <summary>
        /// The pcm pass for AudioMixer.
        /// </summary>
        private float[] pcm;

        /// <summary>
        /// The audio layers in the mixer.
        /// </summary>
        private readonly List<Layer> layers = new List<Layer>();

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="outputSampleRate">The output sample rate of the mixer.</param>
        public AudioMixer(int outputSampleRate) { this.outputSampleRate = outputSampleRate; }

        /// <summary>
        /// Gets the duration of the mixer in seconds.
        /// </summary>
        public float Duration
        {
            get
            {
                if (Layers.Count == 0)
                    return 0.0f;

                // Duration, length and end detection all follow the first layer only; longer later
                // layers are cut off when that layer ends.
                return Layers[0].AudioData.Duration;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the mixer has reached the end of its audio layers.
        /// </summary>
        public bool HasReachedEnd
        {
            get
            {
                if (Layers.Count == 0)
                    return true;

                // Stops one frame short of the last, because interpolation reads the frame after
                // the current position.
                return Layers[0].Position >= Layers[0].AudioData.Length - 1;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the mixer is playing.
        /// </summary>
        public bool IsPlaying { get { return isPlaying; } }

        /// <summary>
        /// Gets the audio layers in the mixer.
        /// </summary>
        public List<Layer> Layers { get { return layers; } }

        /// <summary>
        /// Gets the length of the mixer in audio data points.
        /// </summary>
        public int Length
        {
            get
            {
                if (Layers.Count == 0)
                    return 0;

                return Layers[0].AudioData.Length;
            }
        }

        /// <summary>
        /// Event that is raised when the mixer finishes.
        /// </summary>
        public event Action Finished;

        /// <summary>
        /// Adds new music data to the AudioMixer.
        /// </summary>
        /// <param name="audioData">The audio data to be added to the AudioMixer.</param>
        public void Add(AudioData audioData) { layers.Add(new Layer(audioData, outputSampleRate)); }

        /// <summary>
        /// Clears all layers from the mixer.
        /// </summary>
        public void Clear() { layers.Clear(); }

        /// <summary>
        /// Clones the AudioMixer and its layers.
        /// </summary>
        /// <returns>The cloned AudioMixer.</returns>
        public AudioMixer Clone()
        {
            AudioMixer clone = new AudioMixer(outputSampleRate);

            foreach (Layer layer in Layers)
                clone.layers.Add(layer.Clone());

            return clone;
        }

        /// <summary>
        /// Pauses the mixer.
        /// </summary>
        public void Pause()
        {
            // Peaks are zeroed so meters fall silent instead of holding the last value while
            // nothing is processed.
            isPlaying = false; ClearPeaks();
        }

        /// <summary>
        /// Plays the mixer.
        /// </summary>
        public void Play()
        {
            // Effects are reset before playback so state such as delay tails from an earlier run
            // does not leak into the new one.
            ResetEffects();
            isPlaying = true;
        }

        /// <summary>
        /// Processes the audio data of the mixer.
        /// </summary>
        /// <param name="data">The audio data to process.</param>
        /// <param name="calculatePeaks">A value indicating whether the peaks should be calculated.</param>
        public void Process(float[] data, bool calculatePeaks)
        {
            // When not playing, data is left untouched, so the caller's buffer keeps whatever it
            // held.
            if (isPlaying == false) return;

            // Buffers are reallocated only when the block size changes; a steady size reuses them
            // with no allocation per call.
            CreateEffectBuffers(data.Length);

            for (int i = 0; i < Layers.Count; ++i)
            {
                Layer layer = Layers[i];

                // Each layer renders into a cleared output buffer so its effect chain sees only
                // that layer before it is summed into data.
                ClearOutputBuffer();
                ProcessLayer(layer, output, calculatePeaks);

                for (int j = 0; j < layer.Effects.Count; ++j)
                {
                    if (layer.Effects[j].Bypass == true)
                        continue;

                    // After a swap, input holds the previous stage's result and output is cleared
                    // for the effect to write into, so effects chain in list order.
                    SwapBuffers();
                    ClearOutputBuffer();
                    layer.Effects[j].Process(input, output);
                }

                // Layers are added into data rather than overwriting it, so data must start
                // cleared or it keeps prior content.
                for (int j = 0; j < data.Length; ++j)
                    data[j] += output[j];
            }

            // Clamping happens once after all layers are summed; clamping per layer would change
            // how loud layers combine.
            for (int i = 0; i < data.Length; ++i)
                data[i] = Mathf.Clamp(data[i], -1.0f, 1.0f);

            // Finished is raised from inside Process, so on a render thread it runs on that
            // thread.
            if (HasReachedEnd == true)
            {
                isPlaying = false;
                ClearPeaks();

                if (Finished != null)
                    Finished();
            }
        }

        /// <summary>
        /// Processes the pulse-code modulation (PCM) audio data.
        /// </summary>
        /// <param name="data">The PCM audio data.</param>
        /// <param name="dataLength">The length of the PCM audio data.</param>
        /// <param name="offset">The offset in the PCM audio data.</param>
        /// <param name="count">The number of samples to process.</param>
        public void ProcessPcm(short[] data, int dataLength, int offset, int count)
        {
            if (isPlaying == false) return;

            CreatePcmBuffer(count);
            // The scratch buffer is cleared because Process adds layers into it.
            Array.Clear(pcm, 0, count);
            Process(pcm, false);

            // NOTE: If this is called from another thread, care must be taken with reading the dataLength, because AudioData's buffer can have larger length than what is the actual contents.
            int to = offset + count;

            if (to > dataLength)
                to = dataLength;

            // Writes interleaved stereo pairs, so offset and count are expected to be even.
            // Samples are already clamped to [-1, 1], so scaling by 32767 stays inside short
            // range.
            for (int i = 0, j = offset; j < to; j += 2)
            {
                data[j] = (short)(pcm[i++] * 32767);
                data[j + 1] = (short)(pcm[i++] * 32767);
            }
        }

        /// <summary>
        /// Removes a layer at the specified index.
        /// </summary>
        /// <param name="index">The index of the layer to remove.</param>
        public void RemoveAt(int index) { layers.RemoveAt(index); }

        /// <summary>
        /// Seeks to a specified position in the mixer.
        /// </summary>
        /// <param name="position">The position to seek to, in seconds.</param>
        public void Seek(float position)
        {
            ResetEffects();

            // Position is in source frames, so seconds are scaled by each layer's own rate: 2.5 s
            // at 44100 Hz gives frame 110250.
            for (int i = 0; i < layers.Count; ++i)
                layers[i].Position = position * layers[i].AudioData.SampleRate;
        }

        /// <summary>
        /// Stops the mixer.
        /// </summary>
        public void Stop()
        {
            Pause(); Seek(0.0f);
        }

        /// <summary>
        /// Clears the output buffer.
        /// </summary>
        private void ClearOutputBuffer() { Array.Clear(output, 0, output.Length); }

        /// <summary>
        /// Clears the peaks of all layers in the mixer.
        /// </summary>
        private void ClearPeaks()
        {
            foreach (var layer in layers)
                layer.Peak = 0.0f;
        }

        /// <summary>
        /// Creates buffers for effect processing.
        /// </summary>
        /// <param name="length">The length of the buffers.</param>
        private void CreateEffectBuffers(int length)
        {
            // Checking input alone is enough because input and output are always allocated
            // together with the same length.
            if (input != null && input.Length == length)
                return;

            input = new float[length];
            output = new float[length];
            Debug.Log(string.Concat("Created two intermediate buffers for effect processing of size: ", length));
        }

        /// <summary>
        /// Creates a bit pulse-code modulation (PCM) buffer with the specified length.
        /// </summary>
        /// <param name="length">The length of the buffer.</param>
        private void CreatePcmBuffer(int length)
        {
            if (pcm != null && pcm.Length == length)
                return;

            pcm = new float[length];
            Debug.Log(string.Concat("Created one pcm buffer of size: ", length));
        }

        /// <summary>
        /// Processes a mixer layer and applies the audio data to the specified data array.
        /// </summary>
        /// <param name="layer">The layer to process.</param>
        /// <param name="data">The audio data array to apply the processed audio to.</param>
        /// <param name="calculatePeaks">A value indicating whether to calculate the peak value.</param>
        private void ProcessLayer(Layer layer, float[] data, bool calculatePeaks)
        {
            float peak = 0.0f;
            short[] inputData = layer.AudioData.Data.Shorts;
            int inputLength = layer.AudioData.Length;
            int inputChannels = layer.AudioData.Channels;
            // For mono the right read index equals the left, so both channels take the same
            // sample.
            int inputChannelOffset = (inputChannels == 2) ? 1 : 0;
            int outputLength = data.Length;

            float leftToLeft, leftToRight, rightToLeft, rightToRight;

            // Positive pan fades the left input out of the left output and sends it right;
            // negative pan does the reverse. Pan 0.5 gives left-to-left 0.5 and left-to-right...
            // wait, right-to-left 0.5; the right input stays fully right.
            if (layer.Pan >= 0.0f)
            {
                leftToLeft = 1.0f - layer.Pan;
                leftToRight = 0.0f;
                rightToLeft = layer.Pan;
                rightToRight = 1.0f;
            }
            else
            {
                leftToLeft = 1.0f;
                leftToRight = -layer.Pan;
                rightToLeft = 0.0f;
                rightToRight = 1.0f + layer.Pan;
            }

            leftToLeft *= layer.Volume;
            leftToRight *= layer.Volume;
            rightToLeft *= layer.Volume;
            rightToRight *= layer.Volume;

            // data holds interleaved stereo, so each step writes one left and one right sample.
            for (int i = 0; i < outputLength; i += 2)
            {
                // NOTE: We are using a SRC (Sample Rate Conversion) in this case. We use double to avoid a drift in the position.
                Double position = layer.Position + layer.Offset;

                // Out-of-range positions, including negative ones from an offset, add nothing but
                // still advance, which yields silence before the start and after the end.
                if (position >= 0 && position < inputLength - 1)
                {
                    // NOTE: Pre-calculate some array index values for the left and right channels:
                    int position1 = (int)position;
                    // Index is frame times channels into interleaved shorts; the next frame starts
                    // one frame later, at inputLeftIndex plus inputChannels.
                    int inputLeftIndex = position1 * inputChannels;
                    int inputRightIndex = inputLeftIndex + inputChannels;

                    // NOTE: This is a fast, simple linear interpolation, but it can have low fidelity:
                    float weight2 = (float)(position - position1);
                    float weight1 = 1.0f - weight2;
                    // Dividing the weights by short.MaxValue turns 16-bit samples into floats near
                    // [-1, 1] in the same multiply.
                    weight1 /= (float)short.MaxValue;
                    weight2 /= (float)short.MaxValue;

                    // NOTE: Now do a linear interpolation for the left and right channels from the original audio:
                    float leftFromOriginal = inputData[inputLeftIndex] * weight1 + inputData[inputRightIndex] * weight2;
                    float rightFromOriginal = inputData[inputLeftIndex + inputChannelOffset] * weight1 + inputData[inputRightIndex + inputChannelOffset] * weight2;

                    // NOTE: Finally apply the volume and panning:
                    float leftToMix = leftFromOriginal * leftToLeft + rightFromOriginal * leftToRight;
                    float rightToMix = leftFromOriginal * rightToLeft + rightFromOriginal * rightToRight;

                    // NOTE: And add the calculated left and right channels values to the mix:
                    data[i] += leftToMix;
                    data[i + 1] += rightToMix;

                    if (calculatePeaks == true)
                    {
                        float currentPeak = Mathf.Max(Mathf.Abs(leftToMix), Mathf.Abs(rightToMix));

                        if (currentPeak > peak)
                            peak = currentPeak;
                    }
                }

                // Increment is source rate over output rate, so 22050 Hz into 44100 Hz advances
                // half a frame per output frame.
                layer.Position += layer.Increment;
            }

            // Peak holds the largest level of this block only; with peaks off it is set to 0.
            layer.Peak = peak;
        }

        /// <summary>
        /// Resets the effects of all mixer layers.
        /// </summary>
        private void ResetEffects() { foreach (var layer in Layers) layer.ResetEffects(); }

        /// <summary>
        /// Swaps the input and output buffers.
        /// </summary>
        private void SwapBuffers()
        {
            float[] temp = input;
            input = output;
            output = temp;
        }

        /// <summary>
        /// Represents a layer in the AudioMixer.
        /// </summary>
        public class Layer
        {
            /// <summary>
            /// Information about an audio layer in the mixer.
            /// </summary>
            public readonly AudioData AudioData;

            /// <summary>
            /// The increment value of the layer.
            /// </summary>
            public readonly double Increment;

            /// <summary>
            /// Converted to an increment to position, the polarity of this value determines whether the layer is starting from the beginning with an offset (positive) or after a pause (negative).
            /// </summary>
            public double Offset;

            /// <summary>
            /// The panning of the layer.
            /// </summary>
            public float Pan;

            /// <summary>
            /// The peak value of the layer.
            /// </summary>
            public float Peak;

            /// <summary>
            /// The position of the layer, in audio data. This value corresponds to current sample number of each channel.
            /// Combine it with the Offset to find the audio data position for the mixer processing.
            /// </summary>
            public double Position;

            /// <summary>
            /// List of mixer effects in the layer.
            /// </summary>
            public readonly List<IAudioMixerEffect> Effects = new List<IAudioMixerEffect>();

            /// <summary>
            /// The volume of the layer. In the range from 0 (no sound at all) to 1 (full volume).
            /// </summary>
            public float Volume = 1.0f;

            /// <summary>
            /// Class constructor.
            /// </summary>
            /// <param name="audioData">The audio data of the layer.</param>
            /// <param name="outputSampleRate">The output sample rate of the mixer.</param>
            public Layer(AudioData audioData, int outputSampleRate)
            {
                this.AudioData = audioData;
                // A double ratio keeps the accumulated position from drifting over long tracks;
                // 48000 over 44100 gives about 1.088.
                Increment = (double)audioData.SampleRate / outputSampleRate;
            }

            /// <summary>
            /// Initializes a new instance of the Layer class by copying the properties from another Layer object.
            /// </summary>
            /// <param name="other">The Layer object to be copied.</param>
            private Layer(Layer other)
            {
                AudioData = other.AudioData;
                Increment = other.Increment;
                Volume = other.Volume;
                Pan = other.Pan;
                Position = other.Position;
                Offset = other.Offset;

                // Effects are cloned so a copy, such as one made for rendering, does not share
                // effect state with the live mixer.
                foreach (IAudioMixerEffect fx in other.Effects)
                    Effects.Add(fx.Clone());
            }

            /// <summary>
            /// Gets or sets the offset in seconds.
            /// </summary>
            public double OffsetInSeconds
            {
                // NOTE: The offset needs to be inverted so for example pausing for .4 seconds results in .4 and start with .4 offset result in -.4.
                // This avoids double negatives in other places where the value is used.
                get { return -Offset / AudioData.SampleRate; }
                // Setting 0.4 s at 44100 Hz stores Offset -17640, so the read position lags 17640
                // frames behind Position.
                set { Offset = -(value * AudioData.SampleRate); }
            }

            /// <summary>
            /// Returns a deep copy of this Layer object.
            /// </summary>
            /// <returns>A new instance of Layer that is a copy of this instance.</returns>
            public Layer Clone() { return new Layer(this); }

            /// <summary>
            /// Resets the effects of the layer.
            /// </summary>
            public void ResetEffects() { foreach (var fx in Effects) fx.Reset(); }
        }
    }
}
