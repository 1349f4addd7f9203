/*
 * Builds a lyric list per measure from rows of text cells, one row per measure, placing each cell
 * by its index within the row. Empty and "-" cells are skipped but still count toward the spacing.
 * Null or empty input, or a measure past the data, gives an empty list.
 */
using System.Collections.Generic;

namespace Component_MusicView.Notation
{
	public class LyricsFromCsvData
	{
		private readonly List<MusicNotationLyrics>[] lyrics;
		private static readonly MusicNotationLyrics[] Empty = new MusicNotationLyrics[0];

		public LyricsFromCsvData(List<List<string>> lyricsData)
		{
			if (lyricsData == null || lyricsData.Count == 0)
			{
				return;
			}

			int measuresCount = lyricsData.Count;
			this.lyrics = new List<MusicNotationLyrics>[measuresCount];
			for (int measure = 0; measure < measuresCount; measure++)
			{
				this.lyrics[measure] = new List<MusicNotationLyrics>();
				List<string> lyricsList = lyricsData[measure];

				int length = lyricsList.Count;
				for (int i = 0; i < length; i++)
				{
					string text = lyricsList[i];
					if (string.IsNullOrEmpty(text) || text == "-")
					{
						continue;
					}

					// Example: in a row of four cells, cell 2 gets displacement 2/4 = 0.5.
					float displacement = i / (float)length;
					this.lyrics[measure].Add(new MusicNotationLyrics
					{
							Text = text,
							Displacement = displacement
					});
				}
			}
		}

		public bool HasLyrics
		{
			get
			{
				return this.lyrics != null && this.lyrics.Length != 0;
			}
		}

		public IList<MusicNotationLyrics> GetLyrics(int measure)
		{
			if (!this.HasLyrics || measure >= this.lyrics.Length)
			{
				return Empty;
			}

			return this.lyrics[measure];
		}
	}
}
