/*
 * A radio-style row of toggle buttons that selects a notation index. Pressing a button sets Value,
 * which lights only the matching button, and then raises NotationChanged.
 */
using System;
using Component_MnkPlayer;
using UnityEngine;

namespace Component_MnkEditor
{
	public class NotationToggle : MonoBehaviour
	{
		public event Action<int> NotationChanged;

		public bool Interactable
		{
			set
			{
				canvasGroup.interactable = value;
				notAvailable.SetActive(!value);
			}
		}

		public int Value
		{
			get => value;
			// Setting Value from code updates the buttons without raising NotationChanged.
			set
			{
				this.value = value;
				RefreshInterface();
			}
		}

		public void ButtonPress(int index)
		{
			Value = index;
			NotationChanged?.Invoke(index);
		}

		private void RefreshInterface()
		{
			for (var i = 0; i < buttons.Length; i++)
				buttons[i].SetToggle(i == value);
		}

		/// <summary>
		/// The starting value of -1 leaves every button untoggled.
		/// </summary>
		private int value = -1;
		[SerializeField] private ToggleButton[] buttons;
		[SerializeField] private CanvasGroup canvasGroup;
		[SerializeField] private GameObject notAvailable;
	}
}
