using Component_SongPlayer.NAudio;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Component_SongPlayer
{
	// Encapsulate song timing data - time signatures, tempo, etc.
	public class SongTiming
	{
		// current time signature information
		public readonly TimeSignatureEvent TimeSignature;

		// the key signature of the song
		public readonly KeySignatureEvent KeySignatureEvent;

		// the tempo chagne data
		public readonly TempoData[] TempoChanges;

		// the pulses per quarter note
		public readonly int TicksPerBeat;

		// the maximum tick that has a note on or note off in it, this also acts to 
		// signal the end of the song
		public readonly long MaxNoteTick;

		// the measures in the song
		public readonly Measure[] Measures;

		// the total number of ticks in the song (total duration)
		public readonly long TickCount;

		// a measure within the song
		public struct Measure
		{
			// convert to string
			public override string ToString()
			{
				return "Measure: " + Index + " " + Start + " " + End + " " + Beats;
			}

			// the index of the measure in the song
			public readonly int Index;

			// the start tick of the measure
			public readonly int Start;

			// the end tick of the measure (this is the start tick of the next measure)
			public readonly int End;

			// the beats in the measure based on the beat notation
			public readonly int Beats;

			// quarter notes in this time signature
			public readonly float QuarterNotes;

			// create a structure and save the data
			public Measure(int index, int start, int end, int beats, float quarters)
			{
				Index = index;
				Start = start;
				End = end;
				Beats = beats;
				QuarterNotes = quarters;
			}

			// get a 0-1 up to the end of the measure
			public float GetDisplacement(int tick)
			{
				return ((float)(tick - Start) / (End - Start));
			}
		};

		// tempo information
		public class TempoData
		{
			public override string ToString()
			{
				return $"TEMPO DATA -> StartTick: {StartTick}, EndTick: {EndTick}, Tempo: {Tempo}, StartTime: {StartTime}, EndTime: {EndTime}, StartT: {StartT}, EndT: {EndT}";
			}

			// start / end tick (raw tick in the midi file that this tempo goes from/to)
			public long StartTick;
			public long EndTick;

			// my tempo (BPM)
			public int Tempo;

			// start and end times
			public double StartTime;
			public double EndTime;

			// 0-1 start and end times
			public float StartT;
			public float EndT;
		};

		// copy what we need from the midi file and store it off
		internal SongTiming(MidiFile midiFile)
		{
			// grab how many ticks in a quarter note
			TicksPerBeat = midiFile.DeltaTicksPerQuarterNote;

			// grab all the time signature events from the song
			List<TimeSignatureEvent> timeSigEvents = new List<TimeSignatureEvent>();

			// the set of only tempo events
			Dictionary<long, TempoEvent> tempoEvents = new Dictionary<long, TempoEvent>();

			// find the last tick in the song
			MaxNoteTick = 0;

			// foreach event that matters
			foreach (IList<MidiEvent> el in midiFile.Events)
			{
				foreach (MidiEvent e in el)
				{
					// metadata events
					if (e.CommandCode == MidiCommandCode.MetaEvent)
					{
						// convert
						TimeSignatureEvent tse = e as TimeSignatureEvent;
						if (tse != null)
						{
							// add it to the list of time events
							timeSigEvents.Add(tse);
						}

						// key signature event
						KeySignatureEvent kse = e as KeySignatureEvent;
						if (kse != null)
						{
							KeySignatureEvent = kse;
						}

						// tempo
						TempoEvent te = e as TempoEvent;
						if (te != null)
						{
							// add it to the end of the events, if there's a conflict it'll overwrite anyway
							tempoEvents[te.AbsoluteTime] = te;
						}
					}

					// Only note on/off ticks raise MaxNoteTick, so trailing meta events past the
					// last note do not lengthen the song.
					if (e is NoteEvent)
					{
						// see if this is a note on event AND that the velocity is > 0
						if (MidiEvent.IsNoteOn(e))
						{
							// is this the end of the song
							if (e.AbsoluteTime > MaxNoteTick)
							{
								MaxNoteTick = e.AbsoluteTime;
							}
						}
						// note off
						else if (MidiEvent.IsNoteOff(e))
						{
							// is this the end of the song
							if (e.AbsoluteTime > MaxNoteTick)
							{
								MaxNoteTick = e.AbsoluteTime;
							}
						}
					}
				}
			}

			// sort the time signatures from first to last
			timeSigEvents.Sort(delegate (TimeSignatureEvent a, TimeSignatureEvent b)
			{
				return a.AbsoluteTime.CompareTo(b.AbsoluteTime);
			});

			// if we have no signature events
			// or the first event is not at the begginning, fix that up by filling in a 
			// a default timesignature
			if (timeSigEvents.Count == 0 || timeSigEvents[0].AbsoluteTime > 0)
			{
				// A 4/4 signature at tick 0 guarantees the measure loop below always has a
				// signature for tick 0.
				timeSigEvents.Insert(0, new TimeSignatureEvent(0, 4, 2, 24, 8));
			}

			// copy it over for later -> first timing signature
			TimeSignature = timeSigEvents[0];

			// if there's no key signature then create a default one
			if (KeySignatureEvent == null)
			{
				KeySignatureEvent = new KeySignatureEvent(0, 0, 0);
			}

			// make sure there's at least one tempo event
			if (!tempoEvents.ContainsKey(0))
			{
				// A default tempo at tick 0 means TempoChanges is never empty and its first entry
				// always starts at 0.
				tempoEvents[0] = new TempoEvent(0, 0) { Tempo = 120 };
			}

			// sort the tempo events from first to last and convert those to 
			// tempo changes - data structure we can use quickly in our mixer
			TempoChanges = (from t in tempoEvents.Values
							orderby t.AbsoluteTime
							select new TempoData
							{
								StartTick = t.AbsoluteTime,
								Tempo = (int)t.Tempo
							}).ToArray();

			// pick out length through song
			int ticks = midiFile.DeltaTicksPerQuarterNote;

			// who is the next time signature to check on
			long nextTimeSigChange = 0;

			int beats = 0;

			// the index of the current measure as we are adding them
			int measureIndex = 0;

			// ticks in a measure and quarter notes for beats
			long ticksForMeasure = 0;
			float quarterNotes = 0;

			// index of the next time signature to use
			int nextTimeSig = 0;

			// lists to use for measures
			List<Measure> measuresT = new List<Measure>();

			// find all the measures in the song timeline
			for (long currentTick = 0; currentTick <= MaxNoteTick; )
			{
				// is it time for a time signature change?
				if (currentTick >= nextTimeSigChange)
				{
					// this is the new time signature
					TimeSignatureEvent tse = timeSigEvents[nextTimeSig++];

					// move to the next one
					nextTimeSigChange = nextTimeSig < timeSigEvents.Count ? timeSigEvents[nextTimeSig].AbsoluteTime : long.MaxValue;

					// calculate the number of quarter notes
					int denominator = (int)Math.Pow(2, tse.Denominator);
					// The denominator is stored as a power of two. For 6/8 (Numerator 6,
					// Denominator 3), denominator = 8, so quarterNotes = 6 * 4/8 = 3.
					quarterNotes = tse.Numerator * (4.0f / denominator);

					// calculate how many ticks in a measure
					ticksForMeasure = (long)(ticks * quarterNotes);

					// keep track of how many beeats per measure
					beats = tse.Numerator;

					// a signature that gives no measure length falls back to the default 4/4 measure
					if (ticksForMeasure <= 0)
					{
						quarterNotes = 4;
						beats = 4;
						ticksForMeasure = Math.Max(1L, (long)ticks * 4);
					}
				}

				// add the measure
				measuresT.Add(new Measure(measureIndex++, (int)currentTick, (int)(currentTick + ticksForMeasure), beats, quarterNotes));

				// move forward to the next measure by adding ticksForMeasure that were calculated up there ^^^
				currentTick += ticksForMeasure;
			}

			// copy to measure list
			Measures = measuresT.ToArray();

			// find the end of the song, aka total duration
			TickCount = Measures[Measures.Length - 1].End;

			// some additional calculation to the tempo data to make it easier to calculte on
			CalculateExtraTempoData();
		}

		// calculate the duration of the song based on the tempos and the changes to them
		public double CalculateDuration(float speed)
		{
			// total duration of entire thing
			double t = 0;

			// foreach tempo event, the songs will start and end here
			for (int td = 0; td < TempoChanges.Length; td++)
			{
				// use the next tempo event as the end point for this tempo event
				// if there are no other tempo events then just use the max tick in the song
				long ticks = (td < TempoChanges.Length - 1 ? TempoChanges[td + 1].StartTick : TickCount) - TempoChanges[td].StartTick;

				// add the seconds that that many ticks took to the total time
				t += CalculateSecondsPerTick((int)(TempoChanges[td].Tempo * speed), TicksPerBeat) * ticks;
			}

			// return the total time
			return t;
		}

		// get the beats of the measure at a specific tick
		public int GetBeats(int tick)
		{
			// find the measure for that tick
			return GetMeasure(tick).Beats;
		}

		// get the 0-1 position for a tick in the song
		public float GetNormalizedPositionFromTick(long tick)
		{
			// clamp the tick to the song
			if (tick < 0) tick = 0;
			// Clamping keeps the tick inside the tempo regions, whose last EndTick is TickCount.
			if (tick > TickCount) tick = TickCount;

			// if there are no tempo changes - just normalize the position over the tick length
			if (TempoChanges.Length == 0)
			{
				return Mathf.Clamp01((float)tick / TickCount);
			}

			// find the tempo change this tick belongs to
			foreach (TempoData t in TempoChanges)
			{
				// is the time within this tempo change?
				if (t.StartTick <= tick && tick <= t.EndTick)
				{
					// find the 0-1 between the start and end position
					float d = (tick - t.StartTick) / ((float)(t.EndTick - t.StartTick));

					// return that between t position
					return t.StartT + ((t.EndT - t.StartT) * d);
				}
			}

			// drop to last tempo change
			TempoData last = TempoChanges[TempoChanges.Length - 1];

			// clamp tick to last change
			if (tick < last.StartTick)
			{
				tick = last.StartTick;
			}

			if (tick > last.EndTick)
			{
				tick = last.EndTick;
			}

			// find the 0-1 between the start and end position
			float v = (tick - last.StartTick) / ((float)(last.EndTick - last.StartTick));

			// return that between t position
			return last.StartT + ((last.EndT - last.StartT) * v);
		}

		// how far through a the song is a tick as a float - each measure is a whole number, starting at 1.
		//		Use (int) in conjunction with this to find the song measure number
		public float GetPosition(int tick)
		{
			// find the measure for this tick
			Measure m = GetMeasure(tick);

			// send back measure number + the % through it
			return m.Index + 1 + m.GetDisplacement(tick);
		}

		// convert a 0-1 into a tick position
		public long GetTickFromNormalizedPosition(float t)
		{
			// force 0 - 1
			t = Mathf.Clamp01(t);

			// if there are no tempo changes, use the 0-1 rate and
			// scale it to the whole song
			if (TempoChanges.Length == 0)
			{
				return (long)(t * TickCount);
			}

			// find the position somewhere in the tempo change timings
			foreach (TempoData tempo in TempoChanges)
			{
				// is the position here?
				if (tempo.StartT <= t && t <= tempo.EndT)
				{
					// find the position withing that tempo changes 0-1 range
					float nt = (t - tempo.StartT) / (tempo.EndT - tempo.StartT);
					return tempo.StartTick + ((long)((tempo.EndTick - tempo.StartTick) * nt));
				}
			}

			// it's in the last region
			TempoData last = TempoChanges[TempoChanges.Length - 1];

			// clamp position to last change
			t = Mathf.Clamp(t, last.StartT, last.EndT);

			// where is this in the last tempo change
			float vt = (t - last.StartT) / (last.EndT - last.StartT);

			// send it back as a tick
			return last.StartTick + ((long)((last.EndTick - last.StartTick) * vt));
		}

		// get the seconds per tick value
		// 
		// 60 / beatsPerMinute / ticksPerBeat = secondsPerTick
		private static double CalculateSecondsPerTick(int beatsPerMinute, int ticksPerBeat)
		{
			// assumes a beats per minute value (which would be set for the song in a BPM track), is given in beats per minute, 
			// and that the tick per beat value is how many ticks there are per beat, this is what the DeltaTicksPerQuarterNote is
			double beatsPerSecond = (beatsPerMinute / 60.0);
			// For example, 120 BPM at 480 ticks per beat gives 2 beats/s * 480 = 960 ticks/s, or
			// about 1.04 ms per tick.
			double ticksPerSecond = ticksPerBeat * beatsPerSecond;
			return 1.0 / ticksPerSecond;
		}

		// this will calculate tempo change end ticks and start and end times based on the tick change starts
		// it will go through all the tempo changes to find the time
		// extents of the song
		private void CalculateExtraTempoData()
		{
			// keep track of total time for all tempos
			double totalTime = 0;

			// foreach tempo event, the songs will start and end here
			for (int td = 0; td < TempoChanges.Length; td++)
			{
				// get the current tempo change
				TempoData sourceTempo = TempoChanges[td];

				// use the next tempo event as the end point for this tempo event
				// if there are no other tempo events then just use the max tick in the song
				sourceTempo.EndTick = td < TempoChanges.Length - 1 ? TempoChanges[td + 1].StartTick : TickCount;

				// total ticks in this tempo regime
				long ticks = sourceTempo.EndTick - sourceTempo.StartTick;

				// current tempo
				int tempo = sourceTempo.Tempo;

				// the start and end seconds are related to the start and end time in the midi midiFile
				sourceTempo.StartTime = totalTime;
				// Time adds up region by region, so each region's StartTime is the sum of all the
				// regions before it.
				totalTime += CalculateSecondsPerTick(tempo, TicksPerBeat) * ticks;
				sourceTempo.EndTime = totalTime;
			}

			// now calculate 0-1 start and end times
			// foreach tempo event
			foreach (TempoData td in TempoChanges)
			{
				// normalize the start and end time to a 0-1 value.
				// 0 being the start of the song at the first tempo
				// 1 being the end of the last 
				td.StartT = (float)(td.StartTime / totalTime);
				// If totalTime is zero (no ticks at all), the normalized values come out NaN.
				td.EndT = (float)(td.EndTime / totalTime);
			}
		}

		private Measure GetMeasure(int tick)
		{
			// bounds check
			if (tick < 0) return Measures[0];

			// bounds check
			if (tick >= TickCount) return Measures[Measures.Length - 1];

			// find the last measure that starts at or before the tick
			int lo = 0;
			int hi = Measures.Length - 1;
			while (lo < hi)
			{
				// Rounding mid upward keeps lo = mid moving forward, so the loop cannot stall when
				// hi = lo + 1.
				int mid = lo + (hi - lo + 1) / 2;
				if (Measures[mid].Start <= tick)
				{
					lo = mid;
				}
				else
				{
					hi = mid - 1;
				}
			}

			// send it back
			return Measures[lo];
		}
	}
}
