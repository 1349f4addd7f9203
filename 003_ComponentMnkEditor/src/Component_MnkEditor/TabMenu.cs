using System;
using System.Collections.Generic;
using Component_MnkPlayer;
using UnityEngine;
using UnityEngine.UI;

namespace Component_MnkEditor
{
	/// <summary>
	/// The editor's row of tab buttons, one clone of buttonPrototype per page title. A button
	/// press raises Pressed with its title; the highlighted button shows its toggled state.
	/// </summary>
	public class TabMenu : MonoBehaviour
	{
		public event Action<string> Pressed;

		public void Add(string title)
		{
			var button = Instantiate(buttonPrototype, buttonPrototype.transform.parent, false);
			// The button is named after its title, which SetVisible and SetHighlight match.
			button.gameObject.name = title;
			button.gameObject.SetActive(true);
			button.GetComponentInChildren<Text>().text = title;
			button.SetToggle(false);
			button.onClick.AddListener(() => Pressed?.Invoke(title));
			buttons.Add(button);
		}

		public void Initialize()
		{
			// The prototype is only a hidden template.
			buttonPrototype.gameObject.SetActive(false);
			foreach (var button in buttons)
				Destroy(button.gameObject);
			buttons.Clear();
		}

		/// <summary>
		/// A null title highlights no button.
		/// </summary>
		public void SetHighlight(string title)
		{
			foreach (var button in buttons)
				button.SetToggle(button.gameObject.name == title);
		}

		public void SetVisible(string title, bool visible)
		{
			foreach (var button in buttons)
			{
				if (button.gameObject.name == title)
					button.gameObject.SetActive(visible);
			}
		}

		private readonly List<ToggleButton> buttons = new List<ToggleButton>();
		[SerializeField] private ToggleButton buttonPrototype;
	}
}
