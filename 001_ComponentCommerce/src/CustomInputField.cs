/*
 * Input field that adds double-click word selection and triple-click select-all, and lets Escape
 * drop keyboard focus.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Component_Commerce
{
    public class CustomInputField : InputField
    {
		public override void OnPointerClick(PointerEventData eventData)
		{
			if (text.Length > 0)
			{
				if (eventData.clickCount == 2)
				{
					// A password field selects all of its text on double click instead of one
					// word.
					if (inputType == InputField.InputType.Password)
					{
						SelectAll();
						UpdateLabel();
					}
					else
					{
						SelectWordAtPosition(caretPosition);
						UpdateLabel();
					}
				}
				else if (eventData.clickCount >= 3)
				{
					SelectAll();
					UpdateLabel();
				}
			}
		}

		private void SelectWordAtPosition(int caretpos)
		{
			// Example: text "ab cd" with caret 1 gives pos 1; a space is appended, the next space
			// from index 1 is at 2 and there is none before, so the selection runs from 0 to 2 and
			// covers "ab".
			int pos = Mathf.Min(caretpos, (text.Length - 1));
			string text1 = text.Insert(text.Length, " ");
			int startPos = text1.Substring(pos).IndexOf(' ') + pos;
			int endPos = text1.Substring(0, pos).LastIndexOf(' ') + 1;

			selectionAnchorPosition = endPos;
			selectionFocusPosition = startPos;
		}

		public override void OnUpdateSelected(BaseEventData eventData)
		{
			// Escape consumes the event and clears the selected object, so the field loses focus
			// and the key never reaches the base handler.
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				eventData.Use();
				EventSystem.current.SetSelectedGameObject(null);
			}
			else
			{
				base.OnUpdateSelected(eventData);
			}
		}
	}
}
