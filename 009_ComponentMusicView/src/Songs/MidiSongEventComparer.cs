/*
 * Orders events by tick. At equal ticks, time signature and tempo events sort first, then
 * note-offs, then everything else. It does this by lowering their tick for this comparison only.
 */
using System.Collections.Generic;

namespace Component_MusicView.Songs
{
	public class MidiSongEventComparer : IComparer<MidiSongEvent>
	{
		public int Compare(MidiSongEvent x, MidiSongEvent y)
		{
			long xTick = x.Tick;
			long yTick = y.Tick;

			if (xTick == yTick)
			{
				if (x.Type == MidiSongEventType.NoteOff)
				{
					xTick -= 1;
				}

				if (x.Type == MidiSongEventType.TimeSignature || x.Type == MidiSongEventType.Tempo)
				{
					xTick -= 2;
				}

				if (y.Type == MidiSongEventType.NoteOff)
				{
					yTick -= 1;
				}

				if (y.Type == MidiSongEventType.TimeSignature || y.Type == MidiSongEventType.Tempo)
				{
					yTick -= 2;
				}
			}

			return xTick.CompareTo(yTick);
		}
	}
}
