namespace Component_SongPlayer
{
	// something the audio engine renders, adding its sound into the buffer
	public abstract class AudioNode
	{
		public bool IsActive { get; set; }

		// data is interleaved floats
		public abstract void Process(float[] data, int channels, int sampleRate);

		// offset and count are in samples (shorts) of data, which holds dataLength of them
		public abstract void ProcessPcm(short[] data, int dataLength, int offset, int count, int channels, int sampleRate);
	}
}
