/*
 * Builds the notation for one measure of one channel from MIDI measure data. Notes are transposed,
 * quantized into evenly spaced buckets, and each bucket becomes a chord. The constructor then runs
 * a fixed pipeline: enharmonics, durations, beams, accidentals, dots, triplets, guitar and bass
 * notes, chord symbols, tab subdivisions and note-name lyrics. Later steps read what earlier steps
 * wrote into the chords. Measures must be built in song order, because a chord that rings past the
 * measure end is handed to the next measure. Two static fields keep state across all measures: the
 * accidental buffer and the last chord symbol.
 */
namespace Component_MusicView.Notation
{
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using Songs;


	public class MusicNotationMeasure
	{
		/// <summary>
		/// Maps a staff position in IntLine units to the accidental in force at that position. It
		/// is static, so every measure shares it, and it is cleared at the start of each
		/// InitializeAccidentals call.
		/// </summary>
		static readonly Dictionary<int, int> accidentsBuffer = new Dictionary<int, int>();
		/// <summary>
		/// Last chord symbol placed, stored untransposed, so a measure whose first slot holds no
		/// chord can repeat it. It is reset when measure 1 is built.
		/// </summary>
		static string previousHarmonyChord;

		public readonly bool isBassClef;

		readonly List<MusicNotationChord> chords = new List<MusicNotationChord>();
		readonly List<MusicNotationHarmony> harmonies = new List<MusicNotationHarmony>();
		readonly List<MusicNotationLyrics> indianNoteNames = new List<MusicNotationLyrics>();
		readonly List<MusicNotationLyrics> westernNoteNames = new List<MusicNotationLyrics>();

		readonly List<MusicNotationBeamGroup> beamGroups;
		readonly int bucketCount;
		readonly float bucketDuration;
		readonly long measureEnd;
		readonly int measureNumber;
		readonly long measureStart;
		readonly MidiSongMeasure midiSongMeasure;
		readonly MusicNotationSong musicNotationSong;
		readonly long ticksPerBeat;
		readonly List<MusicNotationTripletGroup> tripletGroups;

		int chordSubdivisions;
		/// <summary>
		/// Set by InitializeDurations when the measure's last chord sounds at least 1/16 longer
		/// than the room it has; the next measure's constructor clones it into its first bucket.
		/// </summary>
		MusicNotationChord chordThatExceedsMeasureEnd;
		bool hasTriplets;
		KeySignature keySignature;
		int tabSubdivisions;
		TimeSignature timeSignature;


		public MusicNotationMeasure(MusicNotationSong musicNotationSong, MidiSongMeasure midiSongMeasure, MusicNotationMeasure previousMeasure, int channel, int tranpose, bool? preferFlats, bool isBass)
		{
			this.musicNotationSong = musicNotationSong;
			this.midiSongMeasure = midiSongMeasure;
			isBassClef = isBass;

			var preTransposedKeySignature = midiSongMeasure.KeySignature;
			keySignature = KeySignature.Transpose(preTransposedKeySignature, tranpose);
			timeSignature = midiSongMeasure.TimeSignature;
			measureNumber = midiSongMeasure.MeasureNumber;
			measureStart = midiSongMeasure.StartTick;
			measureEnd = midiSongMeasure.EndTick;
			ticksPerBeat = midiSongMeasure.Song.TicksPerBeat;

			var notes = midiSongMeasure.GetNotes(channel).ToArray();

			// TRIPLETS
			hasTriplets = notes.Any(note => MusicNotationHelper.IsTriplet(note.Tick, ticksPerBeat));

			// BUCKET COUNT
			bucketCount = midiSongMeasure.GetMaxSubdivisions();
			bucketDuration = 1.0f / 8.0f; // eight notes
			// Triplets scale the grid by 3/2 and each bucket by 2/3. For example, 8 buckets of 1/8
			// become 12 buckets of 1/12, and an odd count such as 5 becomes 15/2 = 7 through
			// integer division.
			if (hasTriplets)
			{
				bucketCount *= 3;
				bucketCount /= 2;
				bucketDuration *= 2;
				bucketDuration /= 3;
			}

			// Manual bucket data.
			var buckets = new MusicNotationChord[bucketCount];

			// Fill in basic notes.
			for (var i = 0; i < notes.Length; ++i)
			{
				var note = notes[i];
				var noteNumber = note.Note + tranpose;
				// Notes pushed outside the MIDI range 0–127 by transposition are dropped.
				if (noteNumber < 0 || noteNumber > 127)
				{
					continue;
				}
				// The bucket is the note's relative position times BucketCount, rounded and
				// clamped. For ticks 0..1919 with 8 buckets, tick 240 gives 1.0005, so bucket 1.
				// Tick 1900 gives 7.92, which rounds to 8 and is clamped to 7.
				var bucketIndex = Mathf.Clamp(Mathf.RoundToInt((float) (note.Tick - measureStart) / (measureEnd - measureStart) * BucketCount), 0, BucketCount - 1);
				var bucket = buckets[bucketIndex];
				if (bucket == null)
				{
					bucket = new MusicNotationChord(this) {Index = bucketIndex};
					buckets[bucketIndex] = bucket;
				}

				bucket.Add(new MusicNotationNote(bucket, noteNumber, isBassClef));
				// Converts ticks to duration units through bucket counts. With 240 ticks per
				// bucket, a 480-tick note gives 2 × 1/8 = 0.25. The chord keeps its longest note's
				// value.
				var soundDuration = note.Duration / (float) TicksPerBucket * BeatsPerBucket;
				if (soundDuration > bucket.SoundDuration)
				{
					bucket.SoundDuration = soundDuration;
				}
			}

			// Manual start chord
			if (buckets[0] == null)
			{
				// Bucket 0 is always filled: either with a tied clone of the previous measure's
				// overflow chord, hidden from tab, or with an empty chord that later becomes a
				// rest.
				if (previousMeasure != null && previousMeasure.chordThatExceedsMeasureEnd != null)
				{
					buckets[0] = previousMeasure.chordThatExceedsMeasureEnd.Clone(this);
					buckets[0].TieWithPreviousMeasure = true;
					buckets[0].HideFromTab = true;
				}
				else
				{
					buckets[0] = new MusicNotationChord(this);
				}
			}

			// Initialize enharmonics.
			foreach (var bucket in buckets)
			{
				bucket?.InitializeEnharmonics(preferFlats);
			}

			// INITIALIZE DURATIONS (BUCKET REPLACEMENT)
			InitializeDurations(buckets);
			// InitializeDurations writes the split and tied chords back into buckets, so chords is
			// filled only after it runs, in bucket order.
			foreach (var chord in buckets)
			{
				if (chord != null)
				{
					chords.Add(chord);
				}
			}

			// INITIALIZE BEAMS
			beamGroups = MusicNotationBeamGroup.CreateBeamGroups(buckets, ticksPerBeat, TicksPerBucket, timeSignature);
			foreach (var beamGroup in beamGroups)
			{
				beamGroup.Initialize();
			}

			// INITIALIZE ACCIDENTALS
			InitializeAccidentals();

			// INITIALIZE DOTS
			foreach (var chord in chords)
			{
				chord.InitializeDots();
			}

			// Triplet groups are searched only when some note in the measure lies on a triplet
			// tick.
			tripletGroups = hasTriplets ? MusicNotationTripletGroup.CreateTripletGroups(chords) : new List<MusicNotationTripletGroup>();
			foreach (var triplet in tripletGroups)
			{
				triplet.Initialize();
			}

			// INITIALIZE GUITAR NOTES
			foreach (var chord in chords)
			{
				chord.InitializeGuitarAndBassNotes();
			}

			// INITIALIZE HARMONIES
			InitializeHarmonies(midiSongMeasure, true, tranpose, preferFlats);

			// Tab subdivisions come from which buckets are occupied after duration splitting has
			// added its tied chords.
			tabSubdivisions = MusicNotationHelper.CalculateSubdivisions(buckets.Select(bucket => bucket != null).ToArray());

			// INITIALIZE LYRICS
			foreach (var chord in buckets)
			{
				if (chord == null)
				{
					continue;
				}
				// Only chords that start a sounded pitch get a note name. Tied continuations,
				// chords carried from the previous measure and chords without notes are skipped.
				if (chord.TiePrevious != null)
				{
					continue;
				}
				if (chord.HideFromTab)
				{
					continue;
				}
				var chordNotes = chord.Notes.Count;
				if (chordNotes == 0)
				{
					continue;
				}
				// The last note in the chord's list supplies the name.
				var note = chord.Notes[chordNotes - 1];
				var octave = 0;
				// The Indian name uses the untransposed pitch, relative to the original key's base
				// note raised by 60; octave stays 0.
				var indianName = NoteNameHelper.MidiToIndianName(note.Note - tranpose, preTransposedKeySignature.BaseNote + 60 + octave);
				indianNoteNames.Add(new MusicNotationLyrics {Displacement = chord.Displacement, Text = indianName});

				var westernName = NoteNameHelper.MidiToWesternName(note.Note, preferFlats);
				westernNoteNames.Add(new MusicNotationLyrics {Displacement = chord.Displacement, Text = westernName});
			}
		}


		public IEnumerable<MusicNotationBeamGroup> BeamGroups => beamGroups;

		public float BeatsPerBucket => bucketDuration;

		public int BucketCount => bucketCount;

		public IList<MusicNotationChord> Chords => chords;

		public int ChordSubdivisions => chordSubdivisions;

		/// <summary>
		/// The fraction of the measure taken by one beat. For example, 480 ticks per beat in a
		/// 1920-tick measure gives 0.25.
		/// </summary>
		public float DisplacementPerBeat => (float) ticksPerBeat / TicksInMeasure;

		public IList<MusicNotationHarmony> Harmonies => harmonies;

		public IList<MusicNotationLyrics> IndianNoteNames => indianNoteNames;

		/// <summary>
		/// True when there are no chords or every chord has zero notes.
		/// </summary>
		public bool IsEmpty => !Chords.Any() || Chords.All(c => c.Count == 0);

		public bool IsKeySignatureChange => midiSongMeasure.IsKeySignatureChange;

		public bool IsTimeSignatureChange => midiSongMeasure.IsTimeSignatureChange;

		public KeySignature KeySignature => keySignature;

		public float TabSudvisions => tabSubdivisions;

		/// <summary>
		/// The end tick is inclusive, hence the +1.
		/// </summary>
		public long TicksInMeasure => measureEnd - measureStart + 1;

		/// <summary>
		/// Integer division, so any leftover ticks at the measure end belong to no bucket.
		/// </summary>
		public long TicksPerBucket => TicksInMeasure / BucketCount;

		public TimeSignature TimeSignature => timeSignature;

		public IEnumerable<MusicNotationTripletGroup> TripletGroups => tripletGroups;

		public IList<MusicNotationLyrics> WesternNoteNames => westernNoteNames;


		/// <summary>
		/// Decides which notes need a printed accidental. The buffer is first seeded with the key
		/// signature's sharp or flat. Each note is then compared with the accidental in force at
		/// its position. A mismatch adds the note's accidental to the chord's group, and the new
		/// value stays in force for the rest of the measure. In an F# key, an F natural shows a
		/// natural sign, and a later F natural in the same measure shows nothing.
		/// </summary>
		void InitializeAccidentals()
		{
			accidentsBuffer.Clear();

			// Initialize accidentsBuffer with key signature.
			if (keySignature.SharpsFlats != 0)
			{
				var baseAccidental = keySignature.SharpsFlats > 0 ? 1 : -1;
				foreach (var position in KeySignatureHelper.GetPositions(keySignature, isBassClef))
				{
					// Doubling matches the IntLine scale. The key accidental is copied every 7
					// steps, three octaves up and three down.
					var intLine = (int) (position * 2);
					for (var o = -3; o <= 3; o++)
					{
						accidentsBuffer[intLine + o * 7] = baseAccidental;
					}
				}
			}

			// Go over each bucket.
			foreach (var chord in Chords)
			{
				foreach (var note in chord.Notes)
				{
					var currentAccidental = accidentsBuffer.ContainsKey(note.IntLine) ? accidentsBuffer[note.IntLine] : 0;
					var newAccidental = note.Accidental;
					if (currentAccidental != newAccidental)
					{
						chord.AccidentalGroup.Add(newAccidental, note.Line);
					}
					accidentsBuffer[note.IntLine] = newAccidental;
				}
				chord.AccidentalGroup.Initialize();
			}
		}

		/// <summary>
		/// Gives each chord a length and splits it into printable pieces. Walking the buckets
		/// backwards, a chord spans every bucket up to the next chord. With chords in buckets 0 and
		/// 3 of 8 (1/8 each), bucket 3 gets 5/8 and bucket 0 gets 3/8. The pieces are normalized,
		/// adjusted for dots, marked as notes or rests, and glued back into dotted values where
		/// possible. They are then turned into tied chords written into buckets.
		/// </summary>
		void InitializeDurations(MusicNotationChord[] buckets)
		{
			// SPLIT
			var subdividedDurations = new List<MusicNotationDuration>[buckets.Length];
			var restCount = 0;
			var isFirst = true;
			// restCount is the number of buckets since the previous chord in the backward walk,
			// including this one; it is reset after each chord.
			for (var index = buckets.Length - 1; index >= 0; index--)
			{
				restCount++;
				var chord = buckets[index];
				if (chord == null)
				{
					continue;
				}
				
				var duration = BeatsPerBucket * restCount;
				var subDurations = MusicNotationHelper.SubdivideDuration(duration, hasTriplets);

				var empty = chord.Notes.Count == 0;

				// The first chord met walking backwards is the measure's last, the only one that
				// can ring over the bar line.
				if (isFirst)
				{
					isFirst = false;
					if (!empty)
					{
						var diff = chord.SoundDuration - duration;
						// Only an overflow of at least 1/16 is carried; the clone keeps just the
						// leftover length.
						if (diff >= (1 / 16.0f))
						{
							chordThatExceedsMeasureEnd = chord.Clone(this);
							chordThatExceedsMeasureEnd.SoundDuration = diff;
						}
					}
				}

				// NORMALIZE
				MusicNotationHelper.NormalizeDurationList(subDurations, chord.Displacement, DisplacementPerBeat, musicNotationSong.UseComplexSubdivisions);

				// DOTS
				if (!empty)
				{
					// A long non-triplet first piece gets shortened when the pitch stops early. A
					// dotted piece is undotted and followed by a rest copy of the same length. The
					// note is halved if the pitch sounds under 34% of the full length; otherwise
					// the rest is halved. For a full length of 1.5 and a sound of 0.4, this gives
					// a 0.5 note and a 1 rest. A sound of 0.8 gives a 1 note and a 0.5 rest.
					if (!subDurations[0].IsTriplet && subDurations[0].BaseDuration >= 0.9f)
					{
						var trueFirstDuration = subDurations[0].FullDuration;
						if (subDurations[0].IsDot)
						{
							if (chord.SoundDuration < trueFirstDuration * 0.67f)
							{
								subDurations[0].IsDot = false;
								subDurations.Insert(1, subDurations[0].Clone());
								subDurations[1].IsRest = true;

								var index2 = chord.SoundDuration < trueFirstDuration * 0.34f ? 0 : 1;
								subDurations[index2].BaseDuration *= 0.5f;
							}
						}
						else
						{
							// Undotted case: if the pitch sounds under 51% of the length, the
							// piece becomes a half-length note plus an equal rest. A length of 1
							// with a sound of 0.4 gives 0.5 + 0.5.
							if (chord.SoundDuration < trueFirstDuration * 0.51f)
							{
								subDurations[0].BaseDuration *= 0.5f;
								subDurations.Insert(1, subDurations[0].Clone());
								subDurations[1].IsRest = true;
							}
						}
					}
				}

				// RESTS
				var timeCount = 0.0f;
				var hasNote = false;

				// Every piece of an empty chord is a rest. The first piece of a sounding chord is
				// always a note. Each later piece stays a note only while the sound lasts past the
				// summed length of the pieces before it.
				for (var i = 0; i < subDurations.Count; i++)
				{
					if (empty)
					{
						subDurations[i].IsRest = true;
						continue;
					}
					if (i == 0)
					{
						continue;
					}

					// Once any piece is already a rest, such as one inserted by the dot step,
					// every later piece is forced to a rest.
					hasNote |= subDurations[i].IsRest;
					if (hasNote)
					{
						subDurations[i].IsRest = true;
						continue;
					}

					timeCount += subDurations[i - 1].FullDuration;
					if (chord.SoundDuration > timeCount)
					{
						subDurations[i].IsRest = false;
					}
					else
					{
						subDurations[i].IsRest = true;
					}
				}

				// RECORD
				subdividedDurations[index] = subDurations;
				restCount = 0;
			}

			// GLUE
			foreach (var durations in subdividedDurations)
			{
				if (durations == null || durations.Count <= 1)
				{
					continue;
				}
				// Two adjacent undotted note pieces, where the first is twice the second, merge
				// into one dotted piece: 0.5 + 0.25 becomes a dotted 0.5.
				for (var i = 0; i < durations.Count - 1; i++)
				{
					var a = durations[i];
					var b = durations[i + 1];
					if (a.IsRest || b.IsRest)
					{
						continue;
					}
					if (a.IsDot || b.IsDot)
					{
						continue;
					}
					if (!Mathf.Approximately(a.BaseDuration, b.BaseDuration * 2))
					{
						continue;
					}
					a.IsDot = true;
					durations.RemoveAt(i + 1);
				}
			}

			// INITIALIZE
			for (var i = 0; i < buckets.Length; i++)
			{
				var durations = subdividedDurations[i];
				if (durations == null)
				{
					continue;
				}

				var originalChord = buckets[i];
				var lastChord = originalChord;

				// The first piece reuses the original chord. Each further piece is a tied clone,
				// placed as many buckets after the previous piece as that piece's length covers. A
				// 0.25 piece with 1/8 buckets puts the next clone 2 buckets later.
				for (var j = 0; j < durations.Count; j++)
				{
					if (j == 0)
					{
						originalChord.Duration.Assign(durations[j]);
					}
					else
					{
						var newChord = originalChord.Clone(this);
						newChord.Index = lastChord.Index + Mathf.FloorToInt(lastChord.Duration.FullDuration / BeatsPerBucket);
						buckets[newChord.Index] = newChord;
						newChord.Duration.Assign(durations[j]);

						lastChord.TieNext = newChord;
						newChord.TiePrevious = lastChord;
						lastChord = newChord;
					}
				}
			}

			// TURN EMPTY CHORDS INTO RESTS
			foreach (var chord in buckets)
			{
				// Chords whose assigned piece is a rest are converted into rests here, after all
				// clones exist.
				if (chord != null && chord.Duration.IsRest)
				{
					chord.TurnRest();
				}
			}
		}

		/// <summary>
		/// Places chord symbols from the song's chord table row for this measure. The row's entries
		/// are spread evenly over the measure: with 4 entries, displacements are 0, 0.25, 0.5 and
		/// 0.75. Entries that are not chords keep their slot but draw nothing. Each placed chord
		/// marks one slot on a grid with one slot per time-signature numerator unit.
		/// chordSubdivisions is derived from that grid and is never less than 1.
		/// </summary>
		void InitializeHarmonies(MidiSongMeasure measureData, bool showRepeatedChords, int transpose, bool? preferFlats)
		{
			if (measureNumber == 1)
			{
				previousHarmonyChord = null;
			}

			var chords = musicNotationSong.ChordsData;
			if (chords == null || chords.Count == 0)
			{
				return;
			}
			// Measure numbers are 1-based and table rows 0-based; a measure past the table's end
			// gets no harmonies.
			var chordsMeasureIndex = measureData.MeasureNumber - 1;
			if (chordsMeasureIndex >= chords.Count) // Song end.
			{
				return;
			}

			// A copy, so the chord carried over below is not written into the song's chord table.
			var measureChords = new List<string>(chords[chordsMeasureIndex]);
			var subdivisionCount = midiSongMeasure.TimeSignature.Numerator;
			var subdivisions = new bool[subdivisionCount];
			for (var i = 0; i < subdivisionCount; ++i)
			{
				subdivisions[i] = false;
			}

			// Ensures first item is chord.
			if (showRepeatedChords)
			{
				// The first slot is filled with the carried chord when the row is empty or its
				// first entry is not a chord.
				if (GuitarHelper.IsChord(previousHarmonyChord))
				{
					if (measureChords.Count == 0)
					{
						measureChords.Add(previousHarmonyChord);
					}
					else if (!GuitarHelper.IsChord(measureChords[0]))
					{
						measureChords[0] = previousHarmonyChord;
					}
				}
			}

			for (var i = 0; i < measureChords.Count; i++)
			{
				var chordName = measureChords[i];
				if (!GuitarHelper.IsChord(chordName))
				{
					continue;
				}

				chordName = GuitarHelper.TransposeChord(chordName, transpose, preferFlats);
				// The repeat test compares untransposed names, matching how previousHarmonyChord
				// is stored.
				if (!showRepeatedChords && measureChords[i] == previousHarmonyChord)
				{
					continue;
				}

				var harmony = new MusicNotationHarmony();
				harmony.Chord = chordName;
				harmony.Displacement = i / (float) measureChords.Count;
				harmonies.Add(harmony);

				// For example, displacement 0.5 in 4/4 marks slot 2 of 4.
				var index = Mathf.Clamp(Mathf.RoundToInt(harmony.Displacement * subdivisionCount), 0, subdivisionCount - 1);
				subdivisions[index] = true;

				// Kept as written, since a chord carried into the next measure is transposed there.
				previousHarmonyChord = measureChords[i];
			}

			chordSubdivisions = Mathf.Max(MusicNotationHelper.CalculateSubdivisions(subdivisions), 1);
		}
	}
}
