using System;
using System.Collections.Generic;
using System.IO;
using Component_SongPlayer;
using MidiEventCollection = global::NAudio.Midi.MidiEventCollection;

namespace Component_DorderiaEditor
{
	/// <summary>
	/// Edits a standard MIDI file in memory: the song's tempo, time and key signature, copyright,
	/// and per channel (1-16, 10 = drums) the notes' pitch and the program. Save writes the edited
	/// file. Meta events the file lacks are added at tick 0 of the first track.
	/// </summary>
	public class MidiTweaker
	{
		private const int DefaultTempo = 120;

		private readonly MidiEventCollection events;

		private Song song;

		/// <summary>
		/// Reads the whole file here, so the stream may be closed right after.
		/// </summary>
		public MidiTweaker(Stream stream)
		{
			events = new global::NAudio.Midi.MidiFile(stream, false).Events;
		}

		/// <summary>
		/// The song as the edited file plays it.
		/// </summary>
		public Song Song
		{
			get
			{
				if (song == null)
				{
					song = Song.FromData(Save(), null);
				}

				return song;
			}
		}

		public void ChangeProgram(int channel, int program)
		{
			bool found = false;

			foreach (var track in events)
			{
				foreach (var e in track)
				{
					var patch = e as PatchChangeEvent;

					if (patch != null && patch.Channel == channel)
					{
						patch.Patch = program;
						found = true;
					}
				}
			}

			// A channel without program changes plays program 0; it gets one at its start, in the
			// track that holds its first event.
			if (!found)
			{
				// (channel messages are the commands below 0xF0; system and meta events carry no channel)
				int trackIndex = FindFirst<MidiEvent>(e => (int)e.CommandCode < 0xF0 && e.Channel == channel, out _);
				InsertAtStart(trackIndex < 0 ? 0 : trackIndex, new PatchChangeEvent(0, channel, program));
			}

			Changed();
		}

		public void GetKeySignature(out int sharpsFlats, out int majorMinor)
		{
			KeySignatureEvent key;
			FindFirst(null, out key);
			sharpsFlats = key != null ? key.SharpsFlats : 0;
			majorMinor = key != null ? key.MajorMinor : 0;
		}

		/// <summary>
		/// The song's first tempo in beats per minute (120 when the file sets none).
		/// </summary>
		public int GetTempo()
		{
			TempoEvent tempo;
			FindFirst(null, out tempo);
			return tempo != null ? (int)Math.Round(tempo.Tempo) : DefaultTempo;
		}

		/// <summary>
		/// The first time signature, denominator as a note value (4 for quarter notes); 4/4 when
		/// the file sets none.
		/// </summary>
		public void GetTimeSignature(out int numerator, out int denominator)
		{
			TimeSignatureEvent time;
			FindFirst(null, out time);
			numerator = time != null ? time.Numerator : 4;
			denominator = time != null ? 1 << time.Denominator : 4;
		}

		/// <summary>
		/// The file's bytes with every change made so far; null when they cannot be written.
		/// </summary>
		public byte[] Save()
		{
			try
			{
				using (var stream = new MemoryStream())
				{
					global::NAudio.Midi.MidiFile.Export(stream, events);
					return stream.ToArray();
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		public void SetCopyright(string text)
		{
			TextEvent copyright;
			int trackIndex = FindFirst(e => e.MetaEventType == MetaEventType.Copyright, out copyright);

			if (copyright != null)
			{
				events[trackIndex][events[trackIndex].IndexOf(copyright)] = new TextEvent(text, MetaEventType.Copyright, copyright.AbsoluteTime);
			}
			else
			{
				InsertAtStart(0, new TextEvent(text, MetaEventType.Copyright, 0));
			}

			Changed();
		}

		public void SetKeySignature(int sharpsFlats, int majorMinor)
		{
			KeySignatureEvent key;
			int trackIndex = FindFirst(null, out key);

			if (key != null)
			{
				events[trackIndex][events[trackIndex].IndexOf(key)] = new KeySignatureEvent(sharpsFlats, majorMinor, key.AbsoluteTime);
			}
			else
			{
				InsertAtStart(0, new KeySignatureEvent(sharpsFlats, majorMinor, 0));
			}

			Changed();
		}

		/// <summary>
		/// Changes the first tempo, the one GetTempo reads; later tempo changes stay as they are.
		/// </summary>
		public void SetTempo(int beatsPerMinute)
		{
			int microseconds = (int)Math.Round(60000000.0 / beatsPerMinute);
			TempoEvent tempo;
			FindFirst(null, out tempo);

			if (tempo != null)
			{
				tempo.MicrosecondsPerQuarterNote = microseconds;
			}
			else
			{
				InsertAtStart(0, new TempoEvent(microseconds, 0));
			}

			Changed();
		}

		/// <summary>
		/// Denominator as a note value, a power of two (2, 4, 8 ...).
		/// </summary>
		public void SetTimeSignature(int numerator, int denominator)
		{
			int exponent = 0;

			while ((1 << exponent) < denominator)
			{
				exponent++;
			}

			if ((1 << exponent) != denominator)
			{
				throw new ArgumentOutOfRangeException("denominator", denominator, "A time signature's denominator is a power of two.");
			}

			TimeSignatureEvent time;
			int trackIndex = FindFirst(null, out time);

			if (time != null)
			{
				events[trackIndex][events[trackIndex].IndexOf(time)] = new TimeSignatureEvent(time.AbsoluteTime, numerator, exponent, time.TicksInMetronomeClick, time.No32ndNotesInQuarterNote);
			}
			else
			{
				// a click each quarter note (24 MIDI clocks), 8 thirty-seconds in a quarter note
				InsertAtStart(0, new TimeSignatureEvent(0, numerator, exponent, 24, 8));
			}

			Changed();
		}

		/// <summary>
		/// Moves every note of the channel by the given semitones. Notes pushed past the MIDI range
		/// stop at 0 or 127, so moving them back does not restore them.
		/// </summary>
		public void TransposeChannel(int channel, int semitones)
		{
			// A note on carries its note off along when its pitch changes, so the note offs paired
			// with a note on are not moved on their own.
			var pairedOffs = new HashSet<MidiEvent>();

			foreach (var track in events)
			{
				foreach (var e in track)
				{
					var noteOn = e as NoteOnEvent;

					if (noteOn != null && noteOn.OffEvent != null)
					{
						pairedOffs.Add(noteOn.OffEvent);
					}
				}
			}

			foreach (var track in events)
			{
				foreach (var e in track)
				{
					var note = e as NoteEvent;

					if (note != null && note.Channel == channel && !pairedOffs.Contains(note))
					{
						note.NoteNumber = Math.Max(0, Math.Min(127, note.NoteNumber + semitones));
					}
				}
			}

			Changed();
		}

		private void Changed()
		{
			song = null;
		}

		/// <summary>
		/// The earliest event of type T that matches (ties: the lower track), and its track; -1 and
		/// null when there is none.
		/// </summary>
		private int FindFirst<T>(Func<T, bool> match, out T first) where T : MidiEvent
		{
			first = null;
			int firstTrack = -1;

			for (int t = 0; t < events.Tracks; t++)
			{
				foreach (var e in events[t])
				{
					var candidate = e as T;

					if (candidate == null || (match != null && !match(candidate)))
					{
						continue;
					}

					if (first == null || candidate.AbsoluteTime < first.AbsoluteTime)
					{
						first = candidate;
						firstTrack = t;
					}

					// a track's events are in time order: its first match is its earliest
					break;
				}
			}

			return firstTrack;
		}

		private void InsertAtStart(int trackIndex, MidiEvent midiEvent)
		{
			events[trackIndex].Insert(0, midiEvent);
		}
	}
}
