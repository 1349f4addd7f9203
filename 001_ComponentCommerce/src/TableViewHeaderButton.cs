/*
 * One column button in a table header. Initialize sets its label, column index, width rules and
 * alignment, and turns it off. IsOn shows the on state as bold text with a visible arrow.
 * ButtonClick raises Clicked with the column index unless the label is empty.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce
{
    public class TableViewHeaderButton : MonoBehaviour
    {
        #region Variables

        [SerializeField] private GameObject arrow;
        [SerializeField] private Text label;
        [SerializeField] private LayoutElement layoutElement;
        [SerializeField] private HorizontalLayoutGroup layoutGroup;

        private const float MIN_WINDOW_WIDTH = 878;

        private bool isOn;

        #endregion

        #region Script API

        public int Column { get; private set; }

        /// <summary>
        /// The setter updates the font and the arrow each time it is set, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsOn
        {
            get
            {
                return isOn;
            }

            set
            {
                isOn = value;
                label.fontStyle = isOn ? FontStyle.Bold : FontStyle.Normal;
                arrow.gameObject.SetActive(isOn);
            }
        }

        #endregion

        #region Events

        public event Action<int> Clicked;

        #endregion

        #region Button API

        [UsedImplicitly]
        public void ButtonClick()
        {
            // A column with an empty header label does not raise Clicked.
            if (string.IsNullOrEmpty(label.text))
            {
                return;
            }

            if (Clicked != null)
            {
                Clicked(Column);
            }
        }

        public void Initialize(int column, string text, float size, float minSize, bool isSizeRelative, bool isCentered)
        {
            TextAnchor align = isCentered ? TextAnchor.MiddleCenter : TextAnchor.MiddleLeft;

            label.text = text;
            Column = column;

            // Relative sizes become a flexible share and absolute sizes become a preferred width;
            // the other value is zeroed. Two relative columns sized 1 and 2 split the spare width
            // 1:2. The minimum width always applies.
            layoutElement.flexibleWidth = isSizeRelative ? size : 0;
            layoutElement.preferredWidth = isSizeRelative ? 0 : size;
            layoutElement.minWidth = minSize;

            layoutGroup.childAlignment = align;

            // New buttons start off, and SetData on the header then marks the sorted column.
            IsOn = false;

        }
        #endregion
    }
}
