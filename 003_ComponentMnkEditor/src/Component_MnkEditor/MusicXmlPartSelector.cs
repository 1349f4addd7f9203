/*
 * Binds a dropdown to one channel's MusicXML part assignment in SongData, either the score or the
 * tab assignment depending on the serialized flag. Set fills the options and selects the stored
 * assignment. After that, user choices replace the channel's assignment.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Calrero.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Component_MnkEditor
{
	public class MusicXmlPartSelector : MonoBehaviour
	{
		[UsedImplicitly]
		public void OnDropdownValueChanged(int value)
		{
			if (ignore)
				return;
			// Option 0 is "None", so choosing it only clears the assignment. Option n maps to part
			// n because the parts are listed one-based after "None".
			if (value == -1)
				return;
			songData.ClearMusicXmlAssignments(channel, score);
			if (value > 0)
				songData.AddMusicXmlAssignment(channel, value, score);
		}

		public void Set(List<string> parts, int channel, SongData songData)
		{
			this.channel = channel;
			this.songData = songData;
			dropdown.options.Clear();
			dropdown.options.Add(new Dropdown.OptionData("None"));
			for (int i = 0; i < parts.Count; i++)
				dropdown.options.Add(new Dropdown.OptionData($"Part {i + 1} - {parts[i]}"));
			dropdown.RefreshShownValue();
			int[] assignments = songData.GetMusicXmlAssignments(channel, score);
			// Only the first stored assignment is shown. The clamp keeps it within the option
			// range, so an assignment of 7 with 3 parts selects option 3.
			int part = Mathf.Clamp(assignments == null ? 0 : assignments[0], 0, parts.Count);
			// Setting the value from code raises the change callback, and the flag stops that from
			// rewriting the assignment.
			ignore = true;
			dropdown.value = part;
			ignore = false;
		}

		private int channel;
		[SerializeField] private Dropdown dropdown;
		private bool ignore;
		[SerializeField] private bool score;
		private SongData songData;
	}
}
