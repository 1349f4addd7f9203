using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Component_MnkEditor
{
	/// <summary>
	/// Input field that adds word selection on double click, select-all on triple click, and Escape
	/// to deselect.
	/// </summary>
	public class CustomInputField : InputField
	{
		//Double click selects all text in password fields, or selects the word under the cursor in other types.
		//Triple click selects all text.
		public override void OnPointerClick(PointerEventData eventData)
		{
			// An empty field ignores multi-clicks, so the word search below never runs on an empty
			// string.
			if (text.Length > 0)
			{
				if (eventData.clickCount == 2)
				{
					if (this.inputType == InputType.Password)
					{
						this.SelectAll();
						this.UpdateLabel();
						return;
					}

					SelectWordAtPosition(this.caretPosition);
					this.UpdateLabel();
					return;
				}
				else if (eventData.clickCount >= 3)
				{
					this.SelectAll();
					this.UpdateLabel();
				}
			}
		}

		//Pressing the escape key deselects the input field.
		public override void OnUpdateSelected(BaseEventData eventData)
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				eventData.Use();
				EventSystem.current.SetSelectedGameObject(null);
				return;
			}

			base.OnUpdateSelected(eventData);
		}

		//Selects the text between 2 found character occurences.
		private void SelectWordAtPosition(int caretpos)
		{
			// Clamping keeps the caret inside the text when it sits after the last character.
			int minIndex = Mathf.Min(caretpos, text.Length - 1);

			// The trailing space guarantees IndexOf finds a match, so the last word ends at text
			// length.
			string newText = text.Insert(text.Length, " ");

			int posAfter = newText.Substring(minIndex).IndexOf(' ') + minIndex;
			// With no space before the caret, LastIndexOf gives -1 and the selection starts at 0.
			int posBefore = newText.Substring(0, minIndex).LastIndexOf(' ') + 1;

			selectionAnchorPosition = posBefore;
			selectionFocusPosition = posAfter;
		}
	}
}
