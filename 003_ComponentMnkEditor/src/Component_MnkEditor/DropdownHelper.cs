/*
 * Selects the first dropdown option whose text matches exactly. If no option matches, or the list
 * is empty, it falls back to the given default index.
 */
using UnityEngine.UI;

namespace Component_MnkEditor
{
    public static class DropdownHelper
    {
        public static void TrySelect(this Dropdown dropdown, string text, int defaultValue = 0)
        {
            int index;

            for (index = 0; index < dropdown.options.Count; index++)
            {
                if (dropdown.options[index].text == text)
                {
                    dropdown.value = index;
                    return;
                }
            }

            dropdown.value = defaultValue;
        }
    }
}
