namespace Component_Calrero
{
    /// <summary>
    /// Interface for audio mixer effects.
    /// </summary>
    public interface IAudioMixerEffect
    {
        /// <summary>
        /// Gets a value indicating whether the effect is bypassed.
        /// </summary>
        bool Bypass { get; }

        /// <summary>
        /// Clones the audio mixer effect.
        /// </summary>
        /// <returns>A clone of the audio mixer effect.</returns>
        IAudioMixerEffect Clone();

        /// <summary>
        /// Processes the input buffer and writes the result to the output buffer.
        /// </summary>
        /// <param name="input">The input buffer.</param>
        /// <param name="output">The output buffer.</param>
        void Process(float[] input, float[] output);

        /// <summary>
        /// Resets the state of the audio mixer effect.
        /// </summary>
        void Reset();
    }
}
