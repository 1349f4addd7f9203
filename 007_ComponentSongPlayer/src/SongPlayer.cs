using System;
using System.Collections.Generic;
using System.Linq;

namespace Component_SongPlayer
{
	/// <summary>
	/// The sequencer: plays a song's midi events into the synth, block by block of the output, at
	/// the frame where each falls, and the metronome's clicks on its own channel. Process runs on
	/// the audio thread, the rest on the caller's; PlaybackEnded and PlaybackLooped are raised on the
	/// thread that processes.
	/// </summary>
	public class SongPlayer
	{
		// metronome clicks: the first beat of a measure and the others (general midi wood blocks)
		private const int MetronomeAccentNote = 76;
		private const int MetronomeNote = 77;
		private const int MetronomeVelocity = 100;

		private const int ChannelCount = 18;

		private readonly object sync = new object();

		private readonly AudioEngine engine;

		private SequencerEvent[] events = new SequencerEvent[0];

		// the next event to play
		private int eventIndex;

		// the play position in ticks
		private double tick;

		private bool isPlaying;
		private bool isLooping;
		private long loopStart;
		private long loopEnd;

		// the latest LoadSong, so an older one that finishes late is dropped
		private int loadCount;

		// registered parameter selected by channel (controllers 101 and 100)
		private readonly int[] rpn = new int[ChannelCount];

		public event Action PlaybackEnded;

		public event Action PlaybackLooped;

		public SongPlayer(int sampleRate, int channels, int polyphony, InstrumentLoader[] loaders)
		{
			engine = new AudioEngine(sampleRate, channels);
			Synth = new Synth(engine, polyphony, loaders);
			Clock = new Clock(sampleRate);
		}

		// play through a synth that is already on an engine (an offline render, say)
		public SongPlayer(AudioEngine engine, Synth synth)
		{
			this.engine = engine;
			Synth = synth;
			Clock = new Clock(engine.SampleRate);
		}

		public Clock Clock { get; }

		public long CurrentTick => (long)tick;

		public bool IsLooping => isLooping;

		public bool IsPlaying => isPlaying;

		// the loaded song, null when none
		public Song Song { get; private set; }

		public Synth Synth { get; }

		public float GetSpeed()
		{
			return Clock.Speed;
		}

		public void SetSpeed(float speed)
		{
			Clock.Speed = speed;
		}

		/// <summary>
		/// Stops, then loads the instruments of the song (and of the metronome) and makes it the
		/// song played, from its start. The callback gets whether that worked; null unloads.
		/// </summary>
		public void LoadSong(Song song, Action<bool> callback)
		{
			int load;
			lock (sync)
			{
				load = ++loadCount;
				isPlaying = false;
				isLooping = false;
				Song = null;
				events = new SequencerEvent[0];
				Reposition(0, true);
			}

			if (song == null)
			{
				callback?.Invoke(true);
				return;
			}

			List<BankProgramIndex> programs = song.Programs.ToList();
			programs.Add(new BankProgramIndex(Synth.GetChannelBank(Synth.MetronomeChannel),
				Synth.GetChannelProgram(Synth.MetronomeChannel), true));

			Synth.InstrumentBank.LoadInstruments(programs, success =>
			{
				lock (sync)
				{
					if (load != loadCount)
					{
						return;
					}

					if (success)
					{
						Song = song;
						events = CreateEvents(song);
						Reposition(0, true);
					}
				}

				callback?.Invoke(success);
			});
		}

		public void Play()
		{
			lock (sync)
			{
				if (Song == null)
				{
					return;
				}

				// from the end, play again from the start
				if (tick >= Song.TickCount)
				{
					Reposition(0, true);
				}

				isPlaying = true;
			}
		}

		public void Pause()
		{
			lock (sync)
			{
				isPlaying = false;
				Synth.AllNotesOff();
			}
		}

		// stop and go back to the start
		public void Stop()
		{
			lock (sync)
			{
				isPlaying = false;
				Reposition(0, true);
			}
		}

		public void Seek(long position)
		{
			lock (sync)
			{
				Reposition(position, true);
			}
		}

		// play from end back to start while looping
		public void BeginLooping(long start, long end)
		{
			lock (sync)
			{
				loopStart = start;
				loopEnd = end;
				isLooping = true;
			}
		}

		public void StopLooping()
		{
			lock (sync)
			{
				isLooping = false;
			}
		}

		// add the next block into data (interleaved, the engine's channels per frame)
		public void Process(float[] data)
		{
			bool ended = false;
			bool looped = false;

			lock (sync)
			{
				Synth.ClearPeaks();
				Sequence(data.Length / engine.Channels, ref ended, ref looped);
				engine.Process(data);
			}

			RaiseEvents(ended, looped);
		}

		// add the next block into data[offset .. offset + count) as 16 bit samples (offset and count in samples)
		public void ProcessPcm(short[] data, int dataLength, int offset, int count)
		{
			bool ended = false;
			bool looped = false;

			lock (sync)
			{
				int samples = Math.Min(count, dataLength - offset);
				if (samples > 0)
				{
					Sequence(samples / engine.Channels, ref ended, ref looped);
				}

				engine.ProcessPcm(data, dataLength, offset, count);
			}

			RaiseEvents(ended, looped);
		}

		private void RaiseEvents(bool ended, bool looped)
		{
			if (looped)
			{
				PlaybackLooped?.Invoke();
			}

			if (ended)
			{
				PlaybackEnded?.Invoke();
			}
		}

		// play the events of the next frames into the synth, each at its frame
		private void Sequence(int frames, ref bool ended, ref bool looped)
		{
			Song song = Song;
			if (!isPlaying || song == null)
			{
				return;
			}

			SongTiming timing = song.Timing;
			int frame = 0;

			while (frame < frames && isPlaying)
			{
				Clock.Tempo = GetTempoChange(timing, tick).Tempo;
				double ticksPerFrame = Clock.GetTicksPerFrame(timing.TicksPerBeat);
				double blockEnd = tick + (frames - frame) * ticksPerFrame;

				// the stretch ends at the next tempo change, the loop's end or the song's end
				double stretchEnd = GetNextTempoChangeTick(timing, tick);
				bool looping = isLooping && loopEnd > loopStart;
				double stop = looping ? Math.Min(loopEnd, song.TickCount) : song.TickCount;
				bool reachesStop = stop <= blockEnd && stop <= stretchEnd;
				if (reachesStop)
				{
					stretchEnd = stop;
				}

				double until = Math.Min(blockEnd, stretchEnd);

				while (eventIndex < events.Length && events[eventIndex].Tick < until)
				{
					int offset = frame + (int)((events[eventIndex].Tick - tick) / ticksPerFrame);
					Play(events[eventIndex], Math.Max(offset, frame));
					eventIndex++;
				}

				if (!reachesStop && until >= blockEnd)
				{
					tick = blockEnd;
					break;
				}

				// (a loop whose end lies behind the position goes back at once)
				frame += (int)Math.Ceiling(Math.Max(0, until - tick) / ticksPerFrame);
				tick = until;

				if (reachesStop)
				{
					if (looping)
					{
						// notes ring out, the channels are set as they are at the loop's start
						Synth.AllNotesOff();
						Reposition(loopStart, false);
						looped = true;
					}
					else
					{
						Synth.AllNotesOff();
						isPlaying = false;
						ended = true;
					}
				}
			}
		}

		// move the play position, setting the channels as the events before it leave them
		private void Reposition(long position, bool reset)
		{
			if (reset)
			{
				Synth.Reset();
			}

			for (int c = 0; c < ChannelCount; c++)
			{
				rpn[c] = -1;
			}

			eventIndex = 0;
			while (eventIndex < events.Length && events[eventIndex].Tick < position)
			{
				if (events[eventIndex].Type != SequencerEventType.NoteOn && events[eventIndex].Type != SequencerEventType.NoteOff)
				{
					Play(events[eventIndex], 0);
				}

				eventIndex++;
			}

			tick = position;

			if (Song != null)
			{
				Clock.Tempo = GetTempoChange(Song.Timing, tick).Tempo;
			}
		}

		private void Play(SequencerEvent e, int offset)
		{
			int channel = e.Channel;
			switch (e.Type)
			{
				case SequencerEventType.NoteOn:
					Synth.NoteOn(channel, e.Data1, e.Data2, offset);
					break;

				case SequencerEventType.NoteOff:
					Synth.NoteOff(channel, e.Data1, offset);
					break;

				case SequencerEventType.Program:
					Synth.SetChannelProgram(channel, e.Data1);
					break;

				case SequencerEventType.PitchBend:
					// 0-16383, 8192 in the middle
					Synth.SetChannelPitchBend(channel, (e.Data1 - 8192) / 8192f);
					break;

				case SequencerEventType.Control:
					Control(channel, e.Data1, e.Data2);
					break;
			}
		}

		private void Control(int channel, int controller, int value)
		{
			switch (controller)
			{
				case 0:
					Synth.SetChannelBank(channel, value);
					break;

				case 1:
					Synth.SetChannelModulation(channel, value / 127f);
					break;

				case 6:
					// data entry for the pitch bend range (registered parameter 0), in semitones
					if (rpn[channel] == 0)
					{
						Synth.SetChannelPitchBendSensitivity(channel, value);
					}
					break;

				case 7:
					// squared, as general midi's volume curve
					float volume = value / 127f;
					Synth.SetChannelVolume(channel, volume * volume);
					break;

				case 10:
					Synth.SetChannelPan(channel, Math.Max(-1f, (value - 64) / 63f));
					break;

				case 64:
					Synth.SetChannelSustain(channel, value >= 64);
					break;

				case 100:
					rpn[channel] = ((rpn[channel] < 0 ? 0 : rpn[channel]) & ~0x7f) | value;
					break;

				case 101:
					rpn[channel] = ((rpn[channel] < 0 ? 0 : rpn[channel]) & 0x7f) | (value << 7);
					break;
			}
		}

		private static SongTiming.TempoData GetTempoChange(SongTiming timing, double position)
		{
			SongTiming.TempoData result = timing.TempoChanges[0];
			foreach (SongTiming.TempoData tempo in timing.TempoChanges)
			{
				if (tempo.StartTick <= position)
				{
					result = tempo;
				}
			}

			return result;
		}

		private static double GetNextTempoChangeTick(SongTiming timing, double position)
		{
			foreach (SongTiming.TempoData tempo in timing.TempoChanges)
			{
				if (tempo.StartTick > position)
				{
					return tempo.StartTick;
				}
			}

			return double.MaxValue;
		}

		// the song's events the synth plays, and the metronome's clicks, in tick order
		private static SequencerEvent[] CreateEvents(Song song)
		{
			List<SequencerEvent> result = new List<SequencerEvent>();

			foreach (MidiEvent e in song.SortedEvents)
			{
				NoteEvent note = e as NoteEvent;
				if (note != null && MidiEvent.IsNoteOn(e))
				{
					result.Add(new SequencerEvent(e.AbsoluteTime, SequencerEventType.NoteOn, e.Channel, note.NoteNumber, note.Velocity));
				}
				else if (note != null && MidiEvent.IsNoteOff(e))
				{
					result.Add(new SequencerEvent(e.AbsoluteTime, SequencerEventType.NoteOff, e.Channel, note.NoteNumber, 0));
				}
				else if (e is ControlChangeEvent)
				{
					ControlChangeEvent control = (ControlChangeEvent)e;
					result.Add(new SequencerEvent(e.AbsoluteTime, SequencerEventType.Control, e.Channel, (int)control.Controller, control.ControllerValue));
				}
				else if (e is PatchChangeEvent)
				{
					result.Add(new SequencerEvent(e.AbsoluteTime, SequencerEventType.Program, e.Channel, ((PatchChangeEvent)e).Patch, 0));
				}
				else if (e is PitchWheelChangeEvent)
				{
					result.Add(new SequencerEvent(e.AbsoluteTime, SequencerEventType.PitchBend, e.Channel, ((PitchWheelChangeEvent)e).Pitch, 0));
				}
			}

			// a click on each beat, let go half a beat later
			foreach (SongTiming.Measure measure in song.Timing.Measures)
			{
				for (int b = 0; b < measure.Beats; b++)
				{
					long length = (measure.End - measure.Start) / measure.Beats;
					long start = measure.Start + b * length;
					int note = b == 0 ? MetronomeAccentNote : MetronomeNote;
					result.Add(new SequencerEvent(start, SequencerEventType.NoteOn, Synth.MetronomeChannel, note, MetronomeVelocity));
					result.Add(new SequencerEvent(start + length / 2, SequencerEventType.NoteOff, Synth.MetronomeChannel, note, 0));
				}
			}

			return result.OrderBy(e => e.Tick).ToArray();
		}

		private enum SequencerEventType
		{
			NoteOn,
			NoteOff,
			Control,
			Program,
			PitchBend
		}

		private struct SequencerEvent
		{
			public readonly long Tick;
			public readonly SequencerEventType Type;
			public readonly int Channel;
			public readonly int Data1;
			public readonly int Data2;

			public SequencerEvent(long tick, SequencerEventType type, int channel, int data1, int data2)
			{
				Tick = tick;
				Type = type;
				Channel = channel;
				Data1 = data1;
				Data2 = data2;
			}
		}
	}
}
