namespace Component_Calrero
{
    /// <summary>
    /// Represents the result of an audio loading operation.
    /// </summary>
    public delegate void AudioLoaderResult(bool success, float[] data, int channels, int sampleRate);
}
