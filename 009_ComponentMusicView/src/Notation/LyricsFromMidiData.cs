/*
 * Groups a song's lyric events by track and measure. Each lyric's displacement is its position as
 * a fraction of the measure's tick span. A repeated lyric at the same track, measure and tick is
 * dropped. GetLyrics falls back from the requested track to the lowest track that has lyrics, then
 * to any track, so a caller gets lyrics whenever the song has any.
 */
using System.Collections.Generic;
using System.Linq;
using Component_MusicView.Songs;

namespace Component_MusicView.Notation
{
	public class LyricsFromMidiData
	{
		private static readonly MusicNotationLyrics[] EmptyLyrics = new MusicNotationLyrics[0];

		private readonly int firstLyricEventTrack;
		private readonly int measuresCount;
		private readonly Dictionary<int, List<MusicNotationLyrics>[]> lyrics = new Dictionary<int, List<MusicNotationLyrics>[]>();

		public LyricsFromMidiData(MidiSong song)
		{
			this.measuresCount = song.Measures.Count;

			this.firstLyricEventTrack = -1;
			var placesWithLyric = new HashSet<string>();

			for (int i = 0; i < this.measuresCount; i++)
			{
				MidiSongMeasure measure = song.Measures[i];
				long min = measure.StartTick;
				long max = measure.EndTick;

				foreach (MidiSongEvent lyric in measure.Lyrics)
				{
					int track = lyric.Track;
					// Identifies a lyric slot; only the first lyric in each slot is kept.
					string placeKey = track + "_" + i + "_" + lyric.Tick;
					if (placesWithLyric.Contains(placeKey))
					{
						continue;
					}

					placesWithLyric.Add(placeKey);

					if (this.firstLyricEventTrack == -1 || track < this.firstLyricEventTrack)
					{
						this.firstLyricEventTrack = track;
					}

					// Example: in a measure spanning ticks 0..1919, a lyric at tick 960 gives
					// 960/1919, just over 0.5.
					float displacement = (float)(lyric.Tick - min) / (max - min);

					this.LyricsAdd(track, i, new MusicNotationLyrics
					{
							Text = lyric.Text,
							Displacement = displacement
					});
				}
			}
		}

		public int TrackCount
		{
			get
			{
				return this.lyrics.Count;
			}
		}

		public IList<MusicNotationLyrics> GetLyrics(int track, int measure)
		{
			if (this.measuresCount == 0 || measure >= this.measuresCount)
			{
				return EmptyLyrics;
			}

			if (this.lyrics.Count == 0)
			{
				return EmptyLyrics;
			}

			if (this.lyrics.ContainsKey(track))
			{
				return this.lyrics[track][measure];
			}

			// firstLyricEventTrack holds the lowest track number that carried a lyric.
			if (this.lyrics.ContainsKey(this.firstLyricEventTrack))
			{
				return this.lyrics[this.firstLyricEventTrack][measure];
			}

			return this.lyrics.First().Value[measure];
		}

		private void LyricsAdd(int track, int measure, MusicNotationLyrics lyrics)
		{
			if (measure >= this.measuresCount)
			{
				return;
			}

			if (!this.lyrics.TryGetValue(track, out List<MusicNotationLyrics>[] measures))
			{
				// A new track gets an empty list for every measure, so GetLyrics can index any
				// measure below measuresCount.
				measures = new List<MusicNotationLyrics>[this.measuresCount];
				for (int i = 0; i < this.measuresCount; i++)
				{
					measures[i] = new List<MusicNotationLyrics>();
				}

				this.lyrics.Add(track, measures);
			}

			measures[measure].Add(lyrics);
		}
	}
}
