/*
 * Reads staff tunings and capo values from the attributes in one element list, keyed by overall
 * staff index. The tunings first seen for a staff are kept, while a later capo for the same staff
 * replaces the earlier one. ScoreData passes the first measure's elements after the staff layout
 * exists.
 */
using System.Collections.Generic;
using Component_MusicXml;

namespace Component_Gakufu
{
	public class TuningsData
	{
		/// <summary>
		/// The dictionary indexer throws KeyNotFoundException for a staff with no capo entry.
		/// </summary>
		public int GetCapo(int staff)
		{
			return capoDictionary[staff];
		}

		public Tuning[] GetTunings(int staff)
		{
			// Returns a new array copy, or null when the staff has no tunings.
			Tuning[] result = tuningDictionary.ContainsKey(staff) ? tuningDictionary[staff].ToArray() : null;

			return result;
		}

		public bool Initialize(List<MeasureElementData> list, ScoreData scoreData)
		{
			if (list == null)
				return false;

			if (list.Count == 0)
				return false;

			foreach (var o in list)
			{
				var attributes = o.Object as Attributes;
				if (attributes == null || attributes.StaffDetails == null)
					continue;

				foreach (var staffDetails in attributes.StaffDetails)
				{
					if (staffDetails.StaffTunings == null || staffDetails.StaffTunings.Length == 0)
						continue;

					var tunings = new List<StaffTuning>();
					// Staff numbers are one-based and default to 1; for example, number 2 in a
					// part with offset 3 gives staff index 4.
					var staffDetailsIndex = (staffDetails.Number ?? 1) - 1;
					var stavesIndex = scoreData.Staves.GetIndex(o.Part, staffDetailsIndex);

					foreach (var staffTuning in staffDetails.StaffTunings)
						tunings.Add(staffTuning);

					if (!tuningDictionary.ContainsKey(stavesIndex))
						tuningDictionary[stavesIndex] = tunings;
				}

				foreach (var staffDetails in attributes.StaffDetails)
				{
					if (!staffDetails.Capo.HasValue)
						continue;

					var staffDetailsIndex = (staffDetails.Number ?? 1) - 1;
					var stavesIndex = scoreData.Staves.GetIndex(o.Part, staffDetailsIndex);

					if (capoDictionary.ContainsKey(stavesIndex))
						capoDictionary[stavesIndex] = 0;

					capoDictionary[stavesIndex] = staffDetails.Capo ?? 0;
				}
			}

			return false;
		}

		private readonly Dictionary<int, int> capoDictionary = new Dictionary<int, int>();
		private readonly Dictionary<int, List<StaffTuning>> tuningDictionary = new Dictionary<int, List<StaffTuning>>();
	}
}
