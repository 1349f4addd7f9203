/*
 * Acts as one navigation tab button with "off" and "on" looks held in two canvas groups. IsOn
 * fades between them by alpha, Text sets both labels together, and a click raises Clicked with the
 * serialized tab id.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
 
namespace Component_Commerce
{
	public class HomeNavigatorButton : MonoBehaviour
	{
		public event Action<string> Clicked;
	
		[SerializeField] private CanvasGroup canvasGroupOff;
		[SerializeField] private CanvasGroup canvasGroupOn;
		[SerializeField] private Text labelOff;
		[SerializeField] private Text labelOn;
		[SerializeField] private string tabID;
	
		public bool IsOn
		{
			set
			{
				// Alpha is only 0 or 1: on shows canvasGroupOn and hides canvasGroupOff, and off
				// does the reverse.
				canvasGroupOff.alpha = (float)(value ? 0 : 1);
				canvasGroupOn.alpha = (float)(value ? 1 : 0);
			}
		}
	
		public string TabId
		{
			get
			{
				return tabID;
			}
		}
	
		public string Text
		{
			set
			{
				labelOff.text = labelOn.text = value;
			}
		}
	
	
		// ----==== Buttons Panel ====---- //
	
		[UsedImplicitly]
		public void ButtonClick()
		{
			if (Clicked != null) Clicked(tabID);
		}
	
	
		// ----==== Specific Methods ====---- //
		
		public void Initialize()
		{
			// Copies the "on" label into both labels so the two states match, then starts
			// unhighlighted.
			Text = labelOn.text;
			IsOn = false;
		}

		public void ToggleTabButton(bool value)
		{
			gameObject.SetActive(value);
		}
	}
}
