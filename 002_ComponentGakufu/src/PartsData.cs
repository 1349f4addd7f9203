using System;
using System.Collections.Generic;
using System.Linq;
using Component_MusicXml;
using UnityEngine;

namespace Component_Gakufu
{
	/// <summary>
	/// Flat list of the staves of all selected parts, with the index range of each part and the
	/// brace groups.
	/// </summary>
	public class PartsData
	{
		public class Group
		{
			public int Count;

			public string Id;

			public int Offset;
		}

		public class BraceGroup
		{
			public int Count;

			public int Offset;

			public GroupSymbol Type;
		}

		public List<BraceGroup> BraceGroups
		{
			get { return braceGroups; }
		}

		public int Count
		{
			get { return staves.Count; }
		}

		public List<Group> Groups
		{
			get { return parts; }
		}

		/// <summary>
		/// Gets the <see cref="StaffData"/> with the specified index.
		/// </summary>
		public StaffData this[int index]
		{
			get { return staves[index]; }
		}

		public void CalculateVerticalLayout(float spaceHeight)
		{
			// The gap between staves is seven spaces of the base height, and it is not scaled by
			// the multiplier.
			var lineSpace = spaceHeight * 7f;

			var y = 0f;
			foreach (var staff in staves)
			{
				var multiplier = 1f;

				switch (staff.ClefSign)
				{
					case ClefSign.TAB:
					{
						// This is a very tall staff, so make it easier to read.
						multiplier = 1.5f;
						break;
					}
					case ClefSign.Percussion:
					{
						// Percussion staves with 2 or 3 lines are doubled in spacing, so that they
						// stay visible.
						if (staff.Lines == 2 || staff.Lines == 3)
							multiplier = 2f;
						break;
					}
				}

				staff.Y = y;
				staff.SpaceHeight = spaceHeight * multiplier;
				staff.Multiplier = multiplier;

				// Height uses the scaled space height just set, so a 5-line TAB staff at
				// spaceHeight 10 uses 60 + 70.
				y += (staff.Height + lineSpace);
			}
		}

		/// <summary>
		/// Gets the index.
		/// </summary>
		/// <param name="part">The part index.</param>
		/// <param name="staff">The staff index, zero-based.</param>
		/// <returns></returns>
		public int GetIndex(int part, int staff)
		{
			// Part is the position among the selected parts, not the original score part index.
			var partData = parts[part];
			return partData.Offset + staff;
		}

		/// <summary>
		/// Gets the staff.
		/// </summary>
		/// <param name="part">The part index.</param>
		/// <param name="staff">The staff index, zero-based.</param>
		/// <returns></returns>
		public StaffData GetStaff(int part, int staff)
		{
			var i = GetIndex(part, staff);
			return this[i];
		}

		public void Initialize(MeasureData measure, ScoreHeaderData scoreHeaderData)
		{
			foreach (var part in measure.MeasureParts)
			{
				int staffCount;
				GetStaffAndLineCount(part, 1, out staffCount, out _);

				var stavesList = new List<StaffData>();
				for (var i = 0; i < staffCount; i++)
				{
					// Each staff takes the clef and staff details numbered for it.
					GetStaffAndLineCount(part, i + 1, out _, out var lineCount);
					GetClefSign(part, i + 1, out var clefSign);

					var staff = new StaffData
					{
						Lines = lineCount,
						ClefSign = clefSign
					};

					stavesList.Add(staff);
				}

				// Staves are appended in part order, which gives each part a contiguous Offset
				// range.
				Add(stavesList, part.PartId);
			}

			CreateBraceGroups(scoreHeaderData);
			MarkStavesThatHaveBrackets();
		}

		private static void GetClefSign(Measure part, int staffNumber, out ClefSign clefSign)
		{
			// The last clef of the staff found in the measure wins; a clef without a number is
			// staff 1's.
			clefSign = ClefSign.None;
			foreach (var element in part.Elements)
			{
				var attributes = element as Attributes;
				if (attributes == null || attributes.Clefs == null)
					continue;

				foreach (var clef in attributes.Clefs)
					if ((clef.Number ?? 1) == staffNumber)
						clefSign = clef.Sign;
			}
		}

		private static void GetStaffAndLineCount(Measure part, int staffNumber, out int staffCount, out int lineCount)
		{
			// The defaults are one staff with five lines, and the last staff-details value of the
			// staff applies; staff details without a number apply to every staff of the part.
			staffCount = 1;
			lineCount = 5;
			foreach (var element in part.Elements)
			{
				var attributes = element as Attributes;
				if (attributes == null)
					continue;

				if (attributes.Staves.HasValue)
					staffCount = attributes.Staves.Value;

				if (attributes.StaffDetails == null)
					continue;

				foreach (var staffDetail in attributes.StaffDetails)
					if (staffDetail.StaffLines.HasValue && (staffDetail.Number ?? staffNumber) == staffNumber)
						lineCount = staffDetail.StaffLines.Value;
			}
		}

		private void Add(IList<StaffData> partStaves, string id)
		{
			var partIndex = parts.Count;
			var offset = staves.Count;
			parts.Add(new Group
			{
				Offset = offset,
				Count = partStaves.Count,
				Id = id
			});
			for (var i = 0; i < partStaves.Count; i++)
			{
				partStaves[i].Part = partIndex;
				partStaves[i].LocalIndex = i;
			}

			staves.AddRange(partStaves);
		}

		private void CreateBraceGroups(ScoreHeaderData scoreHeaderData)
		{
			var startIndex = 0;
			foreach (var partGroup in scoreHeaderData.PartGroups)
			{
				if (partGroup.Group == null)
				{
					foreach (var part in partGroup.Parts)
					{
						// Ungrouped entries advance by their staff count, as the grouped branch does.
						var p = parts.FirstOrDefault(p2 => p2.Id == part.Id);
						if (p != null)
							startIndex += p.Count;
					}

					continue;
				}

				var partCount = 0;
				foreach (var part in partGroup.Parts)
				{
					var p = parts.FirstOrDefault(p2 => p2.Id == part.Id);
					if (p != null)
					{
						partCount += p.Count;
					}
				}

				// A group that covers one staff or none gets no brace, but it still advances the
				// offset.
				if (partCount <= 1)
				{
					startIndex += partCount;
				}
				else
				{
					var braceGroup = new BraceGroup();
					braceGroup.Count = partCount;
					braceGroup.Offset = startIndex;
					braceGroup.Type = partGroup.Group.GroupSymbol;
					startIndex += partCount;
					BraceGroups.Add(braceGroup);
				}
			}
		}

		private void MarkStavesThatHaveBrackets()
		{
			foreach (var braceGroup in braceGroups)
			{
				// Only bracket-type groups mark staves, and other symbols are kept only as brace
				// groups.
				if (braceGroup.Type == null || braceGroup.Type.Value != GroupSymbolValue.bracket)
					continue;

				try
				{
					for (var index = 0; index < braceGroup.Count; index++)
					{
						// If the group offsets run past the last staff, the loop stops at the
						// first bad index, and the staves before it stay marked.
						staves[index + braceGroup.Offset].IsBracketed = true;
					}
				}
				catch
				{
					Debug.LogWarning("Problem with brace group indices");
				}
			}
		}

		#region Fields

		private readonly List<BraceGroup> braceGroups = new List<BraceGroup>();
		private readonly List<Group> parts = new List<Group>();
		private readonly List<StaffData> staves = new List<StaffData>();

		#endregion Fields
	}
}
