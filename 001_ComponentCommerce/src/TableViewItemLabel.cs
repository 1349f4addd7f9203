/*
 * One cell label in a table row, holding its text, alignment and width rules.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce
{
    public class TableViewItemLabel : MonoBehaviour
    {
        #region Variables

        [SerializeField] private Text label;
        [SerializeField] private LayoutElement layoutElement;

        #endregion

        #region Script API

        public void Initialize(string text, float size, float minSize, bool isSizeRelative, TextAnchor alignment)
        {
            label.text = text;
            label.alignment = alignment;

            // The width rules are the same as for header buttons: relative sizes give a flexible
            // share, others give a preferred width, and the minimum always applies.
            layoutElement.flexibleWidth = isSizeRelative ? size : 0;
            layoutElement.preferredWidth = isSizeRelative ? 0 : size;
            layoutElement.minWidth = minSize;
        }
        #endregion
    }
}
