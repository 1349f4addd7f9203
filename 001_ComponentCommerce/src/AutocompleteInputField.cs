/*
 * Consumes Escape, and Return on single-line fields, before the base InputField handles the
 * selected-update event, so its own handling of those keys never runs; every other key goes to the
 * base handler.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Component_Commerce
{
    public class AutocompleteInputField : InputField
    {
        public override void OnUpdateSelected(BaseEventData eventData)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                eventData.Use();
                return;
            }

            if (Input.GetKeyDown(KeyCode.Return) && !multiLine)
            {
                eventData.Use();
                return;
            }

            base.OnUpdateSelected(eventData);
        }
    }
}
