using System.Collections.Generic;
using Component_MusicXml;

namespace Component_Gakufu
{
	/// <summary>
	/// All elements of one measure across the selected parts.
	/// </summary>
	public class MeasureData
	{
		/// <summary>
		/// the header (attributes at the start of the measure)
		/// </summary>
		public readonly MeasureHeaderData Header;

		/// <summary>
		/// the highest tick reached in any part
		/// </summary>
		public readonly float HighestTick;

		/// <summary>
		/// the index of the measure
		/// </summary>
		public readonly int Index;

		/// <summary>
		/// the measure of each selected part
		/// </summary>
		public readonly List<Measure> MeasureParts;

		/// <summary>
		/// the score this measure belongs to
		/// </summary>
		public readonly ScoreData ScoreData;

		/// <summary>
		/// the left and right barlines
		/// </summary>
		public readonly BarlinesData Barlines = new BarlinesData();

		/// <summary>
		/// the elements of all parts, with their tick and part
		/// </summary>
		public readonly List<MeasureElementData> Elements = new List<MeasureElementData>();

		/// <summary>
		/// Initializes a new instance of the <see cref="MeasureData"/> class.
		/// </summary>
		public MeasureData(ScoreData scoreData, List<Measure> measureParts, int index)
		{
			ScoreData = scoreData;
			MeasureParts = measureParts;
			Index = index;

			// Each part starts again at tick 0, so the ticks of all parts line up at the start of
			// the measure.
			var tick = 0;
			for (var part = 0; part < MeasureParts.Count; part++)
			{
				foreach (var element in MeasureParts[part].Elements)
				{
					// HighestTick is checked before the element advances the tick, so a backup
					// that follows the furthest point does not lower the maximum.
					if (tick > HighestTick)
						HighestTick = tick;

					Elements.Add(new MeasureElementData
					{
						Object = element,
						Tick = tick,
						Part = part
					});

					// Chord notes share the tick of the note before them and do not advance it,
					// and a note with no duration adds 0.
					var note = element as Note;
					if (note != null && !note.Chord)
					{
						tick += note.Duration ?? 0;
						continue;
					}

					var backup = element as Backup;
					if (backup != null)
					{
						// A backup moves the cursor back so a later voice can start earlier, for
						// example 4 then 4 then backup 8 returns to 0.
						tick -= backup.Duration;
						continue;
					}

					var forward = element as Forward;
					if (forward != null)
					{
						tick += forward.Duration;
						continue;
					}

					var barline = element as Barline;
					if (barline == null)
						continue;

					// The last barline found for each side wins, across all parts.
					if (barline.Location == RightLeftMiddle.Right)
						Barlines.Right = barline;
					else if (barline.Location == RightLeftMiddle.Left)
						Barlines.Left = barline;
				}

				if (tick > HighestTick)
					HighestTick = tick;

				tick = 0;
			}

			// The header is built last, because it reads the Elements collected above.
			Header = new MeasureHeaderData(this);
		}

		/// <summary>
		/// the next measure, if any
		/// </summary>
		public MeasureData NextMeasureData { get; set; }

		/// <summary>
		/// the previous measure, if any
		/// </summary>
		public MeasureData PreviousMeasureData { get; set; }
	}
}
