/*
 * Holds one bar of a MidiSong: its inclusive tick span, time and key signatures, change flags,
 * lyric events, and note-on events grouped by channel. MidiSong fills it through AddNote and
 * Lyrics while building measures, and readers get notes per channel through GetNotes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Component_MusicView.Songs
{
	public class MidiSongMeasure
	{
		private static readonly List<MidiSongEvent> EmptyChannel = new List<MidiSongEvent>();

		public readonly List<MidiSongEvent> Lyrics = new List<MidiSongEvent>();
		public long EndTick;
		public bool IsKeySignatureChange;
		public bool IsTimeSignatureChange;
		public KeySignature KeySignature;
		public int MeasureNumber;
		public long StartTick;
		public TimeSignature TimeSignature;

		private readonly Dictionary<int, MidiSongMeasureChannel> channels = new Dictionary<int, MidiSongMeasureChannel>();
		private int subdivisions;

		/// <summary>
		/// Only notes count, so a measure with lyrics but no notes is empty.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				foreach (KeyValuePair<int, MidiSongMeasureChannel> channel in this.channels)
				{
					if (channel.Value.Notes.Count > 0)
					{
						return false;
					}
				}

				return true;
			}
		}

		public MidiSong Song { get; set; }

		public void AddNote(MidiSongEvent note)
		{
			if (!this.channels.TryGetValue(note.Channel, out var channel))
			{
				channel = new MidiSongMeasureChannel();
				this.channels.Add(note.Channel, channel);
			}

			channel.Notes.Add(note);
		}

		/// <summary>
		/// Both ends are inclusive, so a 1920-tick bar starting at 0 covers ticks 0..1919.
		/// </summary>
		public bool Contains(long index)
		{
			return this.StartTick <= index && index <= this.EndTick;
		}

		public int GetMaxSubdivisions()
		{
			// Allows eight subdivisions per quarter-note beat, rounded up. For example, 6/8 has 3
			// beats, which gives 24.
			return Mathf.CeilToInt(this.TimeSignature.Beats * 8);
		}

		public IEnumerable<MidiSongEvent> GetNotes(int channel)
		{
			if (!this.channels.TryGetValue(channel, out MidiSongMeasureChannel measureChannel))
			{
				// Absent channels all share one static empty list, so callers must not add to the
				// returned list.
				return EmptyChannel;
			}

			return measureChannel.Notes;
		}

		public override string ToString()
		{
			return string.Format("MeasureNumber: {0}, StartTick: {1}, EndTick: {2}, TimeSignature: {3}, Size: {4}, Notes: {5}", this.MeasureNumber,
					this.StartTick, this.EndTick, this.TimeSignature, this.EndTick - this.StartTick + 1, this.channels.Count);
		}

		private class MidiSongMeasureChannel
		{
			public readonly List<MidiSongEvent> Notes = new List<MidiSongEvent>();
		}
	}
}
