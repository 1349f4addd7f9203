/*
 * Builds one list of lyric syllables per measure, taken only from the first verse of non-chord
 * notes on overall staff 0, each tagged with its note's tick. Initialize appends to the lists it
 * already holds and reads ScoreData.Staves, so the staff layout must be set up first. GetLyrics
 * reads the lists by measure index in the order they were added.
 */
using System.Collections.Generic;
using Component_MusicXml;

namespace Component_Gakufu
{
	/// <summary>
	/// Class that contains all information about the lyrics.
	/// </summary>
	public class LyricsData
	{
		private class MeasureLyrics : List<MeasureLyricData> { }

		private readonly List<MeasureLyrics> measures = new List<MeasureLyrics>();

		public class MeasureLyricData
		{
			public string Text;
			public int Tick;
		}

		public bool IsEmpty
		{
			get
			{
				return measures.TrueForAll(lyrics => lyrics.Count == 0);
			}
		}

		public IEnumerable<MeasureLyricData> GetLyrics(int measureIndex)
		{
			return measures[measureIndex];
		}
		
		public void Initialize(IEnumerable<MeasureData> measuresData)
		{
			// Maps a lyric's name/number to the array position where it first appeared, shared
			// across all measures, so a later lyric with the same name keeps that first verse
			// index even at another position.
			var numbers = new Dictionary<string, int>();

			foreach (var measure in measuresData)
			{
				var measureLyrics = new MeasureLyrics();
				measures.Add(measureLyrics);

				foreach (var element in measure.Elements)
				{
					var note = element.Object as Note;
					if (note == null)
						continue;

					if (note.Chord)
						continue;
					
					var lyrics = note.Lyrics;
					if (lyrics == null || lyrics.Length == 0)
						continue;

					var index = measure.ScoreData.Staves.GetIndex(element.Part, note.StaffOrDefault());
					// Only notes that map to overall staff index 0 are kept.
					if (index != 0)
						continue;

					for (var i = 0; i < lyrics.Length; i++)
					{
						var lyric = lyrics[i];

						// most people will not respect the guidelines for verse numbers...
						var verseNumber = i;
						var name = lyric.GetNameAndNumber();
						if (!string.IsNullOrEmpty(name))
						{
							if (numbers.ContainsKey(name))
							{
								verseNumber = numbers[name];
							}
							else
							{
								numbers[name] = i;
							}
						}

						// only the first verse is used
						if (verseNumber != 0)
							continue;

						var lyricText = lyric.GetText();
						if (string.IsNullOrEmpty(lyricText))
							continue;

						var syllabic = lyric.GetSyllabic();
						switch (syllabic)
						{
							// Begin and Middle syllables get a trailing hyphen, so "Hal" becomes
							// "Hal-".
							case Syllabic.Begin:
							case Syllabic.Middle:
								lyricText += "-";
								break;
						}

						var measureLyricsData = new MeasureLyricData
						{
							Tick = element.Tick,
							Text = lyricText
						};

						measureLyrics.Add(measureLyricsData);
					}
				}
			}
		}
	}
}
