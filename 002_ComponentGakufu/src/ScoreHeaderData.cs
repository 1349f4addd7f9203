/*
 * Walks the part list in order and groups its score parts. A start part-group opens a new group
 * that collects the following parts until a stop marks it complete. Any part outside an open group
 * gets its own complete group with no PartGroup.
 */
using System.Collections.Generic;
using Component_MusicXml;

namespace Component_Gakufu
{
	public class PartGroupData
	{
		public bool CompleteGroup;
		public PartGroup Group;
		public List<ScorePart> Parts;
	}

	public class ScoreHeaderData
	{
		public readonly List<PartGroupData> PartGroups = new List<PartGroupData>();

		public void Initialize(ScoreHeader scoreHeader)
		{
			foreach (var element in scoreHeader.PartList.Elements)
			{
				var partGroup = element as PartGroup;
				if (partGroup != null)
				{
					if (partGroup.Type == StartStop.Start)
					{
						var partGroupData = new PartGroupData();
						partGroupData.Group = partGroup;
						partGroupData.Parts = new List<ScorePart>();
						PartGroups.Add(partGroupData);
					}
					else
					{
						// A stop always closes the newest group, whatever its number; with no
						// group yet, PartGroups.Count - 1 is -1 and the indexer throws.
						if (!PartGroups[PartGroups.Count - 1].CompleteGroup)
						{
							PartGroups[PartGroups.Count - 1].CompleteGroup = true;
						}
					}
				}

				var part = element as ScorePart;
				if (part != null)
				{
					if (PartGroups.Count == 0 || PartGroups[PartGroups.Count - 1].CompleteGroup)
					{
						var partGroupData = new PartGroupData();
						partGroupData.Group = null;
						partGroupData.Parts = new List<ScorePart>();
						partGroupData.Parts.Add(part);
						partGroupData.CompleteGroup = true;
						PartGroups.Add(partGroupData);
					}
					else
					{
						PartGroups[PartGroups.Count - 1].Parts.Add(part);
					}
				}
			}
		}
	}
}
