using System;
using System.Collections.Generic;
using Calrero.Data;
using Component_SongPlayer;
using UnityEngine;

namespace Component_DorderiaEditor
{
	/// <summary>
	/// One ChannelListItem per channel of the song that plays notes, filled from the song's first
	/// program and the channel's settings in SongData. The rows' edits are passed on unchanged.
	/// </summary>
	public class ChannelList : MonoBehaviour
	{
		[SerializeField]
		private ChannelListItem itemPrototype;

		private readonly List<ChannelListItem> items = new List<ChannelListItem>();

		public event Action<int, string> ChangeLabel;

		public event Action<int, string> ChangeNotation;

		public event Action<int, bool> ChangeOctave;

		public event Action<int, BankProgramIndex> ChangeProgram;

		public event Action<int, int> ChangeTabTranspose;

		/// <summary>
		/// Rows are made anew on every call (a row subscribes again each time it is Set); a null
		/// song leaves the list empty.
		/// </summary>
		public void Set(Song song, SongData songData)
		{
			// The prototype is only a hidden template.
			itemPrototype.gameObject.SetActive(false);

			foreach (var item in items)
			{
				Destroy(item.gameObject);
			}

			items.Clear();

			if (song == null)
			{
				return;
			}

			foreach (int channel in song.GetChannelsWithNotes())
			{
				var settings = songData.ChannelsFind(c => c.ChannelNumber == channel);

				var item = Instantiate(itemPrototype, itemPrototype.transform.parent, false);
				item.gameObject.name = "Channel " + channel;
				item.gameObject.SetActive(true);

				item.Set(
					channel,
					song.GetFirstProgramInChannel(channel),
					settings?.Notation,
					settings?.TabTranspose ?? 0,
					settings?.Label
					);

				item.ChangeLabel += (c, value) => ChangeLabel?.Invoke(c, value);
				item.ChangeNotation += (c, value) => ChangeNotation?.Invoke(c, value);
				item.ChangeOctave += (c, up) => ChangeOctave?.Invoke(c, up);
				item.ChangeProgram += (c, program) => ChangeProgram?.Invoke(c, program);
				item.ChangeTabTranspose += (c, value) => ChangeTabTranspose?.Invoke(c, value);

				items.Add(item);
			}
		}
	}
}
