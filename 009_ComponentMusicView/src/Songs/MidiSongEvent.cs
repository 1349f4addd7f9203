/*
 * Wraps one MIDI event as a compact record tagged by type, with its data in generic slots. value1
 * holds the note number, the key's sharps/flats count or the time numerator. value2 holds the note
 * length, the major/minor flag or the time denominator. valueF holds velocity or tempo. Create
 * dispatches on the event kind and returns null for unsupported events and for notes outside
 * 9..96, which MidiSong drops. The typed properties only reinterpret these slots, so reading one
 * that does not match Type returns another kind's data.
 */
using Component_SongPlayer.NAudio;

namespace Component_MusicView.Songs
{
	public class MidiSongEvent
	{
		public string valueString;
		private int channel;
		private long tick;
		private int track;
		private MidiSongEventType type;
		private int value1;
		private int value2;
		private float valueF;

		public int Channel
		{
			get
			{
				return this.channel;
			}
			set
			{
				this.channel = value;
			}
		}

		public int Duration
		{
			get
			{
				return this.value2;
			}
		}

		public KeySignature KeySignature
		{
			get
			{
				return new KeySignature(this.value1, this.value2);
			}
		}

		public int Note
		{
			get
			{
				return this.value1;
			}
		}

		public float Tempo
		{
			get
			{
				return this.valueF;
			}
		}

		public string Text
		{
			get
			{
				return this.valueString;
			}
		}

		public long Tick
		{
			get
			{
				return this.tick;
			}
		}

		public TimeSignature TimeSignature
		{
			get
			{
				return new TimeSignature { Numerator = this.value1, Denominator = this.value2 };
			}
		}

		public int Track
		{
			get
			{
				return this.track;
			}
			set
			{
				this.track = value;
			}
		}

		public MidiSongEventType Type
		{
			get
			{
				return this.type;
			}
		}

		public float Velocity
		{
			get
			{
				return this.valueF;
			}
		}

		/// <summary>
		/// The checks run in order, so a note event is tested as note-on before note-off. Anything
		/// not matched returns null.
		/// </summary>
		public static MidiSongEvent Create(MidiEvent midiEvent)
		{
			if (midiEvent is NoteEvent noteEvent && MidiEvent.IsNoteOn(midiEvent))
			{
				return CreateNoteOnEvent(noteEvent);
			}

			if (midiEvent is NoteEvent noteEvent2 && MidiEvent.IsNoteOff(midiEvent))
			{
				return CreateNoteOffEvent(noteEvent2);
			}

			if (midiEvent is TimeSignatureEvent timeSignatureEvent)
			{
				return CreateTimeSignatureEvent(timeSignatureEvent);
			}

			if (midiEvent is KeySignatureEvent keySignatureEvent)
			{
				return CreateKeySignatureEvent(keySignatureEvent);
			}

			if (midiEvent is TempoEvent tempoEvent)
			{
				return CreateTempoEvent(tempoEvent);
			}

			if (midiEvent is TextEvent textEvent && textEvent.MetaEventType == MetaEventType.Lyric)
			{
				return CreateLyricEvent(textEvent);
			}

			return null;
		}

		/// <summary>
		/// Shifts value1, which is the note number for note events.
		/// </summary>
		public void Transpose(int value)
		{
			this.value1 += value;
		}

		private static MidiSongEvent CreateKeySignatureEvent(KeySignatureEvent keySignatureEvent)
		{
			// A raw sharps/flats count above 128 is read as a signed byte; for example, 253
			// becomes -3, which is three flats. Exactly 128 is left as it is.
			int val = keySignatureEvent.SharpsFlats > 128
					? -256 + keySignatureEvent.SharpsFlats
					: keySignatureEvent.SharpsFlats;
			return new MidiSongEvent
			{
					type = MidiSongEventType.KeySignature,
					tick = keySignatureEvent.AbsoluteTime,
					value1 = val,
					value2 = keySignatureEvent.MajorMinor,
					track = keySignatureEvent.track
			};
		}

		private static MidiSongEvent CreateLyricEvent(TextEvent textEvent)
		{
			return new MidiSongEvent
			{
					type = MidiSongEventType.Lyric,
					tick = textEvent.AbsoluteTime,
					valueString = textEvent.Text.Trim(),
					track = textEvent.track
			};
		}

		private static MidiSongEvent CreateNoteOffEvent(NoteEvent noteEvent)
		{
			// Note numbers above 96 or below 9 yield null.
			if (noteEvent.NoteNumber > 96 || noteEvent.NoteNumber < 9)
			{
				return null;
			}

			return new MidiSongEvent
			{
					type = MidiSongEventType.NoteOff,
					tick = noteEvent.AbsoluteTime,
					channel = noteEvent.Channel,
					value1 = noteEvent.NoteNumber,
					track = noteEvent.track
			};
		}

		private static MidiSongEvent CreateNoteOnEvent(NoteEvent noteEvent)
		{
			if (noteEvent.NoteNumber > 96 || noteEvent.NoteNumber < 9)
			{
				return null;
			}

			var noteOnEvent = noteEvent as NoteOnEvent;
			// Velocity is scaled to 0..1, so 127 becomes 1.0. Duration comes from NoteLength when
			// the event is a NoteOnEvent, and is 0 otherwise.
			return new MidiSongEvent
			{
					type = MidiSongEventType.NoteOn,
					tick = noteEvent.AbsoluteTime,
					valueF = noteEvent.Velocity / 127f,
					value1 = noteEvent.NoteNumber,
					value2 = noteOnEvent?.NoteLength ?? 0,
					channel = noteEvent.Channel,
					track = noteEvent.track
			};
		}

		private static MidiSongEvent CreateTempoEvent(TempoEvent tempoEvent)
		{
			// The tempo is truncated to a whole number before it is stored as a float.
			return new MidiSongEvent
			{
					type = MidiSongEventType.Tempo,
					tick = tempoEvent.AbsoluteTime,
					valueF = (int)tempoEvent.Tempo,
					track = tempoEvent.track
			};
		}

		private static MidiSongEvent CreateTimeSignatureEvent(TimeSignatureEvent timeSignatureEvent)
		{
			MidiSongEvent midiSongEvent = new MidiSongEvent
			{
					type = MidiSongEventType.TimeSignature,
					tick = timeSignatureEvent.AbsoluteTime,
					value1 = timeSignatureEvent.Numerator,
					track = timeSignatureEvent.track
			};

			// The MIDI denominator is a power-of-two exponent: 1 maps to 2, 2 to 4, 3 to 8, 4 to
			// 16 and 5 to 32. Any other value, including 0, falls back to 4.
			int denominator = 4;
			switch (timeSignatureEvent.Denominator)
			{
				case 1:
					denominator = 2;
					break;

				case 2:
					denominator = 4;
					break;

				case 3:
					denominator = 8;
					break;

				case 4:
					denominator = 16;
					break;

				case 5:
					denominator = 32;
					break;
			}

			midiSongEvent.value2 = denominator;
			return midiSongEvent;
		}
	}
}
