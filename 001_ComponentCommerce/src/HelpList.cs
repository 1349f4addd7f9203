using System.Collections.Generic;
using UnityEngine;

namespace Component_Commerce
{
	/// <summary>
	/// The Help tab's questions and answers, one HelpItem row each, cloned from a hidden prototype
	/// under the same parent.
	/// </summary>
	public class HelpList : MonoBehaviour
	{
		[SerializeField] private HelpItem prototypeItem;

		private readonly List<HelpItem> items = new List<HelpItem>();

		public void Initialize()
		{
			prototypeItem.gameObject.SetActive(false);
		}

		/// <summary>
		/// Replaces the rows with the help's questions, in the order the help holds them.
		/// </summary>
		public void Set(Help help)
		{
			foreach (var item in items)
			{
				Destroy(item.gameObject);
			}
			items.Clear();

			if (help == null || help.questions == null)
			{
				return;
			}

			foreach (var question in help.questions)
			{
				var item = Instantiate(prototypeItem, prototypeItem.transform.parent, false);
				item.Set(question.question, question.answer);
				item.gameObject.SetActive(true);
				items.Add(item);
			}
		}
	}
}
