/*
 * Builds one row of the MusicXML assignment list for a channel. The row shows a label with the
 * channel number and an optional instrument, plus a score part selector. It also shows a tab part
 * selector, which is destroyed when tabs are not shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Component_MnkEditor
{
	public class MusicXmlAssignmentListItem : MonoBehaviour
	{
		public void Set
		(
			SongPackageEditor songPackageEditor,
			int channel,
			string instrument,
			List<string> parts,
			bool showTabs
		)
		{
			channelLabel.text = "Channel " + channel;
			if (!string.IsNullOrEmpty(instrument))
				channelLabel.text += " - " + instrument;
			scoreSelector.Set(parts, channel, songPackageEditor.SongPackage.SongData);
			if (showTabs)
				tabSelector.Set(parts, channel, songPackageEditor.SongPackage.SongData);
			else
			{
				// Clearing the field after destroying the object leaves the row with no reference
				// to the removed selector.
				Destroy(tabSelector.gameObject);
				tabSelector = null;
			}
		}

		[SerializeField] private Text channelLabel;
		[SerializeField] private MusicXmlPartSelector scoreSelector;
		[SerializeField] private MusicXmlPartSelector tabSelector;
	}
}
