/*
 * Turns a loaded Song into a sorted list of MidiSongEvents, derives tick ranges for tempo, time
 * signature and key signature, and cuts the song into measures holding their notes and lyrics. The
 * constructor fixes the order: filter and sort events, run BuildRanges, then run BuildMeasures,
 * because measure lengths and keys are read from the ranges. Measure numbers are 1-based. Lookups
 * by tick scan the ranges and fall back to 120, 4/4 or the default key.
 */
using System.Collections.Generic;
using Component_SongPlayer;
using Component_SongPlayer.NAudio;

namespace Component_MusicView.Songs
{
	public class MidiSong
	{
		/// <summary>
		/// The constructor replaces this value with the song's own starting tempo.
		/// </summary>
		public readonly int tempoAtStart = 120;
		private readonly long lastTick;
		private readonly System.Collections.Generic.List<MidiSongEvent> events = new System.Collections.Generic.List<MidiSongEvent>();
		private readonly System.Collections.Generic.List<LongRange<KeySignature>> keySignatureRanges = new System.Collections.Generic.List<LongRange<KeySignature>>();
		private readonly System.Collections.Generic.List<MidiSongMeasure> measures = new System.Collections.Generic.List<MidiSongMeasure>();
		private readonly System.Collections.Generic.List<LongRange<float>> tempoRanges = new System.Collections.Generic.List<LongRange<float>>();

		private readonly System.Collections.Generic.List<LongRange<TimeSignature>> timeSignatureRanges =
				new System.Collections.Generic.List<LongRange<TimeSignature>>();

		private readonly int ticksPerBeat;

		private MidiSong(Song song)
		{
			this.events.Clear();

			this.lastTick = song.TickCount;
			this.ticksPerBeat = song.TicksPerBeat;
			this.tempoAtStart = song.TempoAtStart;

			foreach (var midiEvent in song.MidiEvents)
			{
				MidiSongEvent msEvent = MidiSongEvent.Create(midiEvent);
				if (msEvent != null)
				{
					this.events.Add(msEvent);
				}
			}

			// Sorting orders events by tick. At the same tick, time signature and tempo events
			// come first, then note-offs, then the rest. BuildRanges and BuildMeasures both walk
			// the list in this order.
			this.events.Sort(new MidiSongEventComparer());

			this.BuildRanges();
			this.BuildMeasures();
		}

		public System.Collections.Generic.List<MidiSongEvent> Events
		{
			get
			{
				return this.events;
			}
		}

		public long LastTick
		{
			get
			{
				return this.lastTick;
			}
		}

		public List<MidiSongMeasure> Measures
		{
			get
			{
				return this.measures;
			}
		}

		public int TicksPerBeat
		{
			get
			{
				return this.ticksPerBeat;
			}
		}

		public static MidiSong FromSong(Song song)
		{
			return new MidiSong(song);
		}

		public KeySignature GetKeySignatureAt(long tick)
		{
			long index;
			return this.GetKeySignatureAt(tick, out index);
		}

		/// <summary>
		/// Takes a 1-based measure number. Numbers below 1 give 0, and numbers past the end are
		/// clamped to the last measure.
		/// </summary>
		public long GetMeasureEnd(int measureNumber)
		{
			int index = measureNumber - 1;
			if (index < 0)
			{
				return 0;
			}

			int measuresCount = this.Measures.Count;
			if (measuresCount == 0)
			{
				return 0;
			}

			if (index >= measuresCount)
			{
				return this.Measures[measuresCount - 1].EndTick;
			}

			return this.Measures[index].EndTick;
		}

		/// <summary>
		/// A tick outside every measure gives measure 1.
		/// </summary>
		public int GetMeasureNumber(long tick)
		{
			for (int i = 0, count = this.Measures.Count; i < count; i++)
			{
				MidiSongMeasure measure = this.Measures[i];
				if (measure.Contains(tick))
				{
					return measure.MeasureNumber;
				}
			}

			return 1;
		}

		public long GetMeasureStart(int measureNumber)
		{
			int index = measureNumber - 1;
			if (index < 0)
			{
				return 0;
			}

			int measuresCount = this.Measures.Count;
			if (measuresCount == 0)
			{
				return 0;
			}

			if (index >= measuresCount)
			{
				return this.Measures[measuresCount - 1].StartTick;
			}

			return this.Measures[index].StartTick;
		}

		public float GetTempoAt(long tick)
		{
			long index;
			return this.GetTempoAt(tick, out index);
		}

		public TimeSignature GetTimeSignatureAt(long tick)
		{
			long index;
			return this.GetTimeSignatureAt(tick, out index);
		}

		private void BuildMeasures()
		{
			this.Measures.Clear();
			int index = 0;
			long currentTick = 0;
			int measureNumber = 1;
			int currentTimeSignatureIndex = 0;
			do
			{
				TimeSignature timeSignature = this.timeSignatureRanges[currentTimeSignatureIndex].Data;
				// The beat length scales by 4/denominator. Example: 480 ticks per beat in 6/8
				// gives 240 ticks per beat, times 6, for 1440 ticks per bar.
				int sizeTicks = (int)(this.TicksPerBeat * (4f / timeSignature.Denominator)) * timeSignature.Numerator;
				// A signature that gives no bar length (numerator 0) would never advance the tick;
				// like the song's own timing it falls back to 4/4.
				if (sizeTicks <= 0)
				{
					timeSignature = TimeSignature.Default;
					sizeTicks = System.Math.Max(1, this.TicksPerBeat * 4);
				}
				// Starts bars while currentTick lies inside the current range. The last bar can
				// run past the range end, so a signature change takes effect at the next bar
				// start. A range that bars wholly overrun yields no bars.
				while (this.timeSignatureRanges[currentTimeSignatureIndex].Contains(currentTick))
				{
					KeySignature keySignature = this.GetKeySignatureAt(currentTick);
					long endTick = currentTick + sizeTicks - 1;
					MidiSongMeasure measure = new MidiSongMeasure
					{
							Song = this,
							MeasureNumber = measureNumber++,
							StartTick = currentTick,
							EndTick = endTick,
							TimeSignature = timeSignature,
							KeySignature = keySignature
					};

					// index carries over between measures, so each event is visited once. Because
					// Events is sorted, the scan stops at the first event past this measure.
					// Events other than NoteOn and Lyric are passed over.
					for (; index < this.Events.Count && measure.Contains(this.Events[index].Tick); index++)
					{
						MidiSongEvent e = this.Events[index];
						if (e.Type == MidiSongEventType.NoteOn)
						{
							measure.AddNote(this.Events[index]);
						}
						else if (e.Type == MidiSongEventType.Lyric)
						{
							measure.Lyrics.Add(e);
						}
					}

					this.Measures.Add(measure);
					currentTick += sizeTicks;
				}

				currentTimeSignatureIndex++;
			} while (currentTick <= this.LastTick && currentTimeSignatureIndex < this.timeSignatureRanges.Count);

			// Drops a trailing measure that has no notes. Only the last measure is checked, so
			// earlier empty measures stay.
			if (this.measures.Count > 0 && this.measures[this.measures.Count - 1].IsEmpty)
			{
				this.measures.RemoveAt(this.measures.Count - 1);
			}

			// Flags the first measure, and each measure whose time or key signature differs from
			// the previous one, as a change.
			if (this.measures.Count > 0)
			{
				TimeSignature last = this.measures[0].TimeSignature;
				this.measures[0].IsTimeSignatureChange = true;
				for (int i = 1; i < this.measures.Count; i++)
				{
					TimeSignature now = this.measures[i].TimeSignature;
					if (now != last)
					{
						this.measures[i].IsTimeSignatureChange = true;
						last = now;
					}
				}

				KeySignature lastK = this.measures[0].KeySignature;
				this.measures[0].IsKeySignatureChange = true;
				for (int i = 1; i < this.measures.Count; i++)
				{
					KeySignature nowK = this.measures[i].KeySignature;
					if (nowK != lastK)
					{
						this.measures[i].IsKeySignatureChange = true;
						lastK = nowK;
					}
				}
			}
		}

		/// <summary>
		/// Turns tempo and signature events into consecutive ranges. Each range starts at its
		/// event's tick and ends one tick before the next range, and the last ends at LastTick. A
		/// default range (120, 4/4 or the default key) is inserted at tick 0 when the first event
		/// comes later or when there is none.
		/// </summary>
		private void BuildRanges()
		{
			this.tempoRanges.Clear();
			this.timeSignatureRanges.Clear();
			this.keySignatureRanges.Clear();

			foreach (MidiSongEvent e in this.Events)
			{
				if (e.Type == MidiSongEventType.Tempo)
				{
					// When two tempo events share a tick, the later one in sort order wins.
					if (this.tempoRanges.Count > 0 && this.tempoRanges[this.tempoRanges.Count - 1].Min == e.Tick)
					{
						this.tempoRanges[this.tempoRanges.Count - 1].Data = e.Tempo;
					}
					else
					{
						this.tempoRanges.Add(new LongRange<float>(e.Tempo, e.Tick, long.MaxValue));
					}
				}
				else if (e.Type == MidiSongEventType.TimeSignature)
				{
					// Time signatures at the same tick are not merged. The earlier range then gets
					// Max = Min - 1 and contains no tick.
					this.timeSignatureRanges.Add(new LongRange<TimeSignature>(e.TimeSignature, e.Tick, long.MaxValue));
				}
				else if (e.Type == MidiSongEventType.KeySignature)
				{
					if (this.keySignatureRanges.Count > 0 && this.keySignatureRanges[this.keySignatureRanges.Count - 1].Min == e.Tick)
					{
						var item = this.keySignatureRanges[this.keySignatureRanges.Count - 1];
						// At a shared tick, a key with no sharps or flats is replaced by the next
						// key, but a key with accidentals is kept.
						if (item.Data.SharpsFlats == 0)
						{
							item.Data = e.KeySignature;
						}
					}
					else
					{
						this.keySignatureRanges.Add(new LongRange<KeySignature>(e.KeySignature, e.Tick, long.MaxValue));
					}
				}
			}

			for (int i = 0; i < this.tempoRanges.Count - 1; i++)
			{
				this.tempoRanges[i].Max = this.tempoRanges[i + 1].Min - 1;
			}

			if (this.tempoRanges.Count == 0)
			{
				this.tempoRanges.Insert(0, new LongRange<float>(120, 0, this.LastTick));
			}
			else if (this.tempoRanges[0].Min != 0)
			{
				this.tempoRanges.Insert(0, new LongRange<float>(120, 0, this.tempoRanges[0].Min - 1));
			}

			this.tempoRanges[this.tempoRanges.Count - 1].Max = this.LastTick;

			for (int i = 0; i < this.timeSignatureRanges.Count - 1; i++)
			{
				this.timeSignatureRanges[i].Max = this.timeSignatureRanges[i + 1].Min - 1;
			}

			if (this.timeSignatureRanges.Count == 0)
			{
				this.timeSignatureRanges.Insert(0, new LongRange<TimeSignature>(TimeSignature.Default, 0, this.LastTick));
			}
			else if (this.timeSignatureRanges[0].Min != 0)
			{
				this.timeSignatureRanges.Insert(0, new LongRange<TimeSignature>(TimeSignature.Default, 0, this.timeSignatureRanges[0].Min - 1));
			}

			this.timeSignatureRanges[this.timeSignatureRanges.Count - 1].Max = this.LastTick;

			for (int i = 0; i < this.keySignatureRanges.Count - 1; i++)
			{
				this.keySignatureRanges[i].Max = this.keySignatureRanges[i + 1].Min - 1;
			}

			if (this.keySignatureRanges.Count == 0)
			{
				this.keySignatureRanges.Insert(0, new LongRange<KeySignature>(KeySignature.Default, 0, this.LastTick));
			}
			else if (this.keySignatureRanges[0].Min != 0)
			{
				this.keySignatureRanges.Insert(0, new LongRange<KeySignature>(KeySignature.Default, 0, this.keySignatureRanges[0].Min - 1));
			}

			this.keySignatureRanges[this.keySignatureRanges.Count - 1].Max = this.LastTick;
		}

		/// <summary>
		/// Linear scan that returns the first range containing the tick and reports where that
		/// range starts. Ticks outside every range, such as ticks past LastTick, give the default
		/// key.
		/// </summary>
		private KeySignature GetKeySignatureAt(long tick, out long tickWhereChangedOccured)
		{
			tickWhereChangedOccured = 0;
			foreach (var range in this.keySignatureRanges)
			{
				if (range.Contains(tick))
				{
					tickWhereChangedOccured = range.Min;
					return range.Data;
				}
			}

			return KeySignature.Default;
		}

		private float GetTempoAt(long tick, out long tickWhereChangedOccured)
		{
			tickWhereChangedOccured = 0;
			for (int i = 0, count = this.tempoRanges.Count; i < count; i++)
			{
				LongRange<float> range = this.tempoRanges[i];
				if (range.Contains(tick))
				{
					tickWhereChangedOccured = range.Min;
					return range.Data;
				}
			}

			return 120;
		}

		private TimeSignature GetTimeSignatureAt(long tick, out long tickWhereChangedOccured)
		{
			tickWhereChangedOccured = 0;
			for (int i = 0, count = this.timeSignatureRanges.Count; i < count; i++)
			{
				LongRange<TimeSignature> range = this.timeSignatureRanges[i];
				if (range.Contains(tick))
				{
					tickWhereChangedOccured = range.Min;
					return range.Data;
				}
			}

			return TimeSignature.Default;
		}
	}
}
