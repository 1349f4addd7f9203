using System.Collections.Generic;

namespace Component_SongPlayer
{
	// renders its nodes into the output buffer, block by block
	public class AudioEngine
	{
		public readonly int SampleRate;

		public readonly int Channels;

		private readonly List<AudioNode> nodes = new List<AudioNode>();

		public AudioEngine(int sampleRate, int channels)
		{
			SampleRate = sampleRate;
			Channels = channels;
		}

		public void Add(AudioNode node)
		{
			nodes.Add(node);
		}

		// adds every node's sound into data (interleaved, Channels per frame)
		public void Process(float[] data)
		{
			for (int i = 0; i < nodes.Count; i++)
			{
				nodes[i].Process(data, Channels, SampleRate);
			}
		}

		// adds every node's sound into data[offset .. offset + count) as 16 bit samples
		public void ProcessPcm(short[] data, int dataLength, int offset, int count)
		{
			for (int i = 0; i < nodes.Count; i++)
			{
				nodes[i].ProcessPcm(data, dataLength, offset, count, Channels, SampleRate);
			}
		}
	}
}
