/*
 * Maps each MIDI channel to the track that carries most of that channel's NoteOn events. The
 * constructor counts NoteOn events per channel and per track, then keeps the winning track for
 * each channel. GetTrack answers lookups against that result.
 */
using System.Collections.Generic;
using Component_MusicView.Songs;

namespace Component_MusicView.Notation
{
	public class ChannelToTrackMap
	{
		private readonly Dictionary<int, int> channelToTrackMap = new Dictionary<int, int>();

		public ChannelToTrackMap(MidiSong song)
		{
			var channelTrackCount = new Dictionary<int, Dictionary<int, int>>();

			foreach (MidiSongEvent midiEvent in song.Events)
			{
				if (midiEvent.Type == MidiSongEventType.NoteOn)
				{
					if (!channelTrackCount.TryGetValue(midiEvent.Channel, out var counter))
					{
						counter = new Dictionary<int, int>();
						channelTrackCount.Add(midiEvent.Channel, counter);
					}

					Increment(counter, midiEvent.Track);
				}
			}

			foreach (var kv in channelTrackCount)
			{
				var channel = kv.Key;
				// When tracks tie, Max keeps whichever track it meets first, because it only
				// replaces on a strictly larger count.
				var mostUsedTrackForChannel = Max(kv.Value);
				this.channelToTrackMap[channel] = mostUsedTrackForChannel;
			}
		}

		private static void Increment(Dictionary<int, int> count, int key)
		{
			if (!count.ContainsKey(key))
			{
				count[key] = 1;
			}
			else
			{
				count[key]++;
			}
		}

		public int GetTrack(int track)
		{
			// The argument is used as a channel key. Channels that had no NoteOn events are not
			// stored, so they come back unchanged.
			if (!this.channelToTrackMap.ContainsKey(track))
			{
				return track;
			}

			return this.channelToTrackMap[track];
		}

		private static int Max(Dictionary<int, int> count)
		{
			// An empty count returns -1. The constructor never passes an empty count, because each
			// counter gets at least one increment.
			int maxElementNumber = -1;
			int maxCount = -1;
			foreach (var kv in count)
			{
				if (kv.Value > maxCount)
				{
					maxElementNumber = kv.Key;
					maxCount = kv.Value;
				}
			}

			return maxElementNumber;
		}
	}
}
