using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Component_SongPlayer.NAudio;

namespace Component_SongPlayer
{
	// a midi song: its events, its time map and the instruments it needs
	public class Song
	{
		private readonly MidiFile midiFile;

		private readonly List<BankProgramIndex> programs = new List<BankProgramIndex>();

		// the song's time map
		public readonly SongTiming Timing;

		// every track's events in one list, in tick order (events at one tick keep the file's order)
		internal readonly MidiEvent[] SortedEvents;

		private Song(MidiFile midiFile)
		{
			this.midiFile = midiFile;
			Timing = new SongTiming(midiFile);
			SortedEvents = MidiEvents.OrderBy(e => e.AbsoluteTime).ToArray();

			// the instrument each note is played with: bank select and program change by channel
			int[] banks = new int[17];
			int[] patches = new int[17];
			foreach (MidiEvent e in SortedEvents)
			{
				if (e.Channel < 1 || e.Channel > 16)
				{
					continue;
				}

				ControlChangeEvent control = e as ControlChangeEvent;
				if (control != null && control.Controller == MidiController.BankSelect)
				{
					banks[e.Channel] = control.ControllerValue;
				}
				else if (e is PatchChangeEvent)
				{
					patches[e.Channel] = ((PatchChangeEvent)e).Patch;
				}
				else if (MidiEvent.IsNoteOn(e))
				{
					BankProgramIndex index = new BankProgramIndex(banks[e.Channel], patches[e.Channel], e.Channel == Synth.DrumsChannel);
					if (!programs.Contains(index))
					{
						programs.Add(index);
					}
				}
			}
		}

		// the instruments the song's notes are played with
		public IEnumerable<BankProgramIndex> Programs => programs;

		// the events of all tracks, track by track; each event knows its track
		public IEnumerable<MidiEvent> MidiEvents
		{
			get
			{
				for (int t = 0; t < midiFile.Tracks; t++)
				{
					foreach (MidiEvent e in midiFile.Events[t])
					{
						yield return e;
					}
				}
			}
		}

		// the tempo at tick 0 in beats per minute
		public int TempoAtStart => Timing.TempoChanges[0].Tempo;

		// the end of the last measure
		public long TickCount => Timing.TickCount;

		public int TicksPerBeat => Timing.TicksPerBeat;

		/// <summary>
		/// Reads a standard midi file. The name only serves in the message when the data is not
		/// one.
		/// </summary>
		public static Song FromData(byte[] data, string name)
		{
			try
			{
				using (MemoryStream stream = new MemoryStream(data))
				{
					return new Song(new MidiFile(stream, false));
				}
			}
			catch (Exception e) when (e is FormatException || e is EndOfStreamException)
			{
				throw new InvalidDataException((name ?? "The data") + " is not a readable midi file: " + e.Message, e);
			}
		}

		// the channels (1-16) that play notes, in order
		public IEnumerable<int> GetChannelsWithNotes()
		{
			return SortedEvents.Where(MidiEvent.IsNoteOn).Select(e => e.Channel).Distinct().OrderBy(c => c).ToList();
		}

		// the first program set in a channel, with the bank selected then (program 0 when none)
		public BankProgramIndex GetFirstProgramInChannel(int channel)
		{
			int bank = 0;
			foreach (MidiEvent e in SortedEvents)
			{
				if (e.Channel != channel)
				{
					continue;
				}

				ControlChangeEvent control = e as ControlChangeEvent;
				if (control != null && control.Controller == MidiController.BankSelect)
				{
					bank = control.ControllerValue;
				}
				else if (e is PatchChangeEvent)
				{
					return new BankProgramIndex(bank, ((PatchChangeEvent)e).Patch, channel == Synth.DrumsChannel);
				}
			}

			return new BankProgramIndex(bank, 0, channel == Synth.DrumsChannel);
		}

		// the first volume (controller 7) set in a channel, 0-1 (1 when none)
		public float GetFirstVolumeInChannel(int channel)
		{
			foreach (MidiEvent e in SortedEvents)
			{
				ControlChangeEvent control = e as ControlChangeEvent;
				if (control != null && e.Channel == channel && control.Controller == MidiController.MainVolume)
				{
					return control.ControllerValue / 127f;
				}
			}

			return 1;
		}
	}
}
