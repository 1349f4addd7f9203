using System;
using System.Collections.Generic;
using Component_MusicXml;

namespace Component_Gakufu
{
	/// <summary>
	/// Class of all that is required to draw the score.
	/// </summary>
	public class ScoreData
	{
		/// <summary>
		/// has swing?
		/// </summary>
		public readonly bool IsSwing;

		/// <summary>
		/// the clefs data
		/// </summary>
		public readonly ClefsData Clefs = new ClefsData();

		/// <summary>
		/// the score header data (used to connect multiple parts)
		/// </summary>
		public readonly ScoreHeaderData Header = new ScoreHeaderData();

		/// <summary>
		/// the keys data
		/// </summary>
		public readonly KeysData Keys = new KeysData();

		/// <summary>
		/// the lyrics data.
		/// </summary>
		public readonly LyricsData Lyrics = new LyricsData();

		/// <summary>
		/// the measures
		/// </summary>
		public readonly List<MeasureData> Measures = new List<MeasureData>();

		/// <summary>
		/// describes the stave layout based on the parts present
		/// </summary>
		public readonly PartsData Staves = new PartsData();

		/// <summary>
		/// the transposition data
		/// </summary>
		public readonly TransposeData Transposes = new TransposeData();

		/// <summary>
		/// tuning data
		/// </summary>
		public readonly TuningsData Tunings = new TuningsData();

		/// <summary>
		/// Initializes a new instance of the <see cref="ScoreData"/> class.
		/// </summary>
		public ScoreData(Score score, int[] parts = null)
		{
			// Swing is taken from the score as a whole, not from the selected parts.
			IsSwing = score.IsSwing;

			Header.Initialize(score.Header);
			// Measures must exist before any step below, since each of them reads Measures and
			// Measures[0] has to be present.
			CreateMeasures(score, parts);
			// Staves are built from the first measure only, so staff counts, line counts and clefs
			// that change later do not alter the layout.
			Staves.Initialize(Measures[0], Header);
			Clefs.Initialize(Measures);
			Keys.Initialize(Measures);
			Transposes.Initialize(Measures);
			// Tunings and capos are read from the first measure only.
			Tunings.Initialize(Measures[0].Elements, this);
			Lyrics.Initialize(Measures);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ScoreData"/> class.
		/// </summary>
		public ScoreData(string musicXmlText, int[] parts = null)
			: this(Score.FromText(musicXmlText), parts)
		{
		}

		/// <summary>
		/// Gets the name of the main key signature.
		/// </summary>
		/// <returns></returns>
		public string GetMainKeySignatureName(int transpose)
		{
			if (Measures.Count > 0)
				return Measures[0].Header.GetMainKeySignatureName(transpose);

			return string.Empty;
		}

		/// <summary>
		/// Gets the filter of the parts.
		/// </summary>
		private static HashSet<int> GetPartsFilter(Score score, int[] parts)
		{
			// Indices outside 0..partCount-1 are dropped silently, and duplicates collapse because
			// this is a set.
			var result = new HashSet<int>();
			var partCount = score.Parts.Count;
			if (parts != null)
			{
				foreach (var partIndex in parts)
				{
					if (partIndex >= 0 && partIndex < partCount)
						result.Add(partIndex);
				}
			}

			// If nothing usable was requested (null, empty or all out of range), every part is
			// kept.
			if (result.Count == 0)
				for (int i = 0; i < partCount; i++)
					result.Add(i);

			return result;
		}

		/// <summary>
		/// Creates the measures.
		/// </summary>
		private void CreateMeasures(Score score, int[] parts)
		{
			var parts2 = GetPartsFilter(score, parts);

			// The measure count comes from part 0, so every part is expected to have at least that
			// many measures.
			var measureCount = score.Parts[0].Measures.Count;
			var partCount = score.Parts.Count;
			for (var i = 0; i < measureCount; i++)
			{
				var measureParts = new List<Measure>();
				for (var j = 0; j < partCount; j++)
				{
					if (!parts2.Contains(j))
						continue;

					measureParts.Add(score.Parts[j].Measures[i]);
				}

				// Parts keep their score order here, whatever order they were requested in, so the
				// part index j becomes a position among the kept parts.
				var measureData = new MeasureData(this, measureParts, i);
				Measures.Add(measureData);
			}

			var measuresCount = Measures.Count;
			for (var index = 0; index < measuresCount; index++)
			{
				if (index > 0)
				{
					// The first measure has no previous measure and the last has no next one, so
					// both links stay null.
					Measures[index].PreviousMeasureData = Measures[index - 1];
				}

				if (index < measuresCount - 1)
				{
					Measures[index].NextMeasureData = Measures[index + 1];
				}
			}

			// This runs after linking and replaces the last measure's right barline, unless it is a
			// repeat.
			EnsureFinalBarline();
		}

		/// <summary>
		/// Ensures the final barline.
		/// </summary>
		private void EnsureFinalBarline()
		{
			var last = Measures.Count - 1;
			// With no measures, last is -1 and this line throws. A final backward repeat keeps its
			// barline, so its dots are not lost.
			if (Measures[last].Barlines.Right == null || Measures[last].Barlines.Right.Repeat == null)
				Measures[last].Barlines.Right = new Barline(BarStyle.LightHeavy, RightLeftMiddle.Right);
		}
	}
}
