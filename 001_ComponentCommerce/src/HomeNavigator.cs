/*
 * Drives the home navigation bar. Initialize subscribes to every tab button and re-raises its
 * clicks as TabClicked with the tab id, while ButtonHome raises HomeClicked. Highlighting and
 * showing buttons are keyed by the same tab id strings. Initialize should run once, since each
 * call adds another subscription.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
 
namespace Component_Commerce
{
	public class HomeNavigator : MonoBehaviour
	{
		public event Action HomeClicked;
		public event Action<string> TabClicked;
	
		[SerializeField] private HomeNavigatorButton[] buttons;
		[SerializeField] private HomeNavigatorButton profileButton;
		[SerializeField] private GameObject unreadMessages;
	
		[UsedImplicitly]
		public void ButtonHome()
		{
			if (HomeClicked != null) HomeClicked ();
		}
	
		public void HighlightButton(string tabId)
		{
			foreach (HomeNavigatorButton button in buttons)
			{
				// Exact string match; at most one button lights up, and an unknown id turns them
				// all off.
				button.IsOn = (button.TabId == tabId);
			}
		}
	
		public void Initialize()
		{
			foreach (HomeNavigatorButton button in buttons)
			{
				button.Initialize();
				button.Clicked += OnButtonClicked;
			}
		}

		public void ToggleTabButton(string tabId, bool value)
		{
			foreach (HomeNavigatorButton button in buttons)
			{
				if (button.TabId == tabId)
					button.ToggleTabButton(value);
			}
		}
	
		public void SetUnreadNotifications(bool value)
		{
			unreadMessages.gameObject.SetActive(value);
		}
	
		public void SetUsername(string value)
		{
			// A null or empty name shows "N/A".
			profileButton.Text = string.IsNullOrEmpty(value) ? "N/A" : value;
		}
	
	
		// ----==== Events ===--- //
	
		private void OnButtonClicked(string tabId)
		{
			if (TabClicked != null) TabClicked(tabId);
		}
	}
}
