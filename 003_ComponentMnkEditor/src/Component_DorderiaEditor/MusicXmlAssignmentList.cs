using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Component_MnkEditor;
using Component_SongPlayer;
using UnityEngine;

namespace Component_DorderiaEditor
{
	/// <summary>
	/// One MusicXmlAssignmentListItem per channel of the song that plays notes, offering the parts
	/// of the package's MusicXML (part N at option N) for the channel's score and tab.
	/// </summary>
	public class MusicXmlAssignmentList : MonoBehaviour
	{
		[SerializeField]
		private MusicXmlAssignmentListItem itemPrototype;

		private readonly List<MusicXmlAssignmentListItem> items = new List<MusicXmlAssignmentListItem>();

		/// <summary>
		/// A null song leaves the list empty.
		/// </summary>
		public void Set(SongPackageEditor editor, Song song)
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

			List<string> parts = GetPartNames(editor.SongPackage.MusicXmlText);

			foreach (int channel in song.GetChannelsWithNotes())
			{
				var item = Instantiate(itemPrototype, itemPrototype.transform.parent, false);
				item.gameObject.name = "Channel " + channel;
				item.gameObject.SetActive(true);

				// The drum channel's score also serves as its tab, so it offers no tab choice.
				item.Set(editor, channel, InstrumentInfo.GetName(song.GetFirstProgramInChannel(channel)), parts, channel != Synth.DrumsChannel);

				items.Add(item);
			}
		}

		/// <summary>
		/// The names of the score parts in part-list order (the id where a part has no name); none
		/// when there is no MusicXML or it cannot be read.
		/// </summary>
		private static List<string> GetPartNames(string musicXmlText)
		{
			if (string.IsNullOrEmpty(musicXmlText))
			{
				return new List<string>();
			}

			try
			{
				var partList = XDocument.Parse(musicXmlText).Root.Element("part-list");

				if (partList == null)
				{
					return new List<string>();
				}

				return partList
					.Elements("score-part")
					.Select(p => (string)p.Element("part-name") ?? (string)p.Attribute("id"))
					.ToList();
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				return new List<string>();
			}
		}
	}
}
