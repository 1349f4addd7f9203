using System.Collections.Generic;
using Mnk.SongPackage;
using UnityEngine;
using UnityEngine.UI;

namespace Component_MnkEditor
{
	/// <summary>
	/// The validator's findings, one clone of itemPrototype per finding, in the order added.
	/// </summary>
	public class ValidateList : MonoBehaviour
	{
		public void Add(ValidationLevel level, string title, string content)
		{
			var item = Instantiate(itemPrototype, itemPrototype.transform.parent, false);
			item.gameObject.SetActive(true);
			item.text = level + ": " + title + "\n" + content;
			items.Add(item);
		}

		public void Clear()
		{
			foreach (var item in items)
				Destroy(item.gameObject);
			items.Clear();
		}

		public void Intialize()
		{
			// The prototype is only a hidden template.
			itemPrototype.gameObject.SetActive(false);
			Clear();
		}

		private readonly List<Text> items = new List<Text>();
		[SerializeField] private Text itemPrototype;
	}
}
