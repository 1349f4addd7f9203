/*
 * A scroller cell that renders a table's header row. SetData clears the old header buttons and
 * clones one button from a hidden prototype for each visible column the adapter reports. Button
 * clicks go through ButtonClicked, which highlights the clicked column and raises Clicked. Clicked
 * carries exactly one handler, the current entry's onClicked, which is tracked in subscribedClick.
 * With isInteractive false, clicks are not wired and highlighting is skipped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Component_Commerce
{
    public class TableViewHeader : ScrollObject
    {
        #region Variables

        /// <summary>
        /// These are the live clones made by Add. The prototype itself is never put in the list.
        /// </summary>
        private readonly List<TableViewHeaderButton> buttons = new List<TableViewHeaderButton>();
        [SerializeField] private bool isInteractive = true;
        [SerializeField] private TableViewHeaderButton prototypeButton;
        /// <summary>
        /// This holds the handler added to Clicked on the last SetData, so that it can be removed
        /// when the cell is reused.
        /// </summary>
        private Action<int> subscribedClick;

        #endregion

        #region Event API
        
        public event Action<int> Clicked;

        #endregion

        #region Script API

        public override void SetData(ScrollObjectData tableViewData)
        {
            var tableHeader = tableViewData as TableViewHeaderData;

            // The prototype is hidden and the old clones destroyed before new ones are made, so a
            // reused header does not pile up buttons.
            Initialize();
            ClearHeaderButtons();

            // The adapter's column index is kept even when columns are hidden. With four columns
            // and column 1 hidden, the buttons get Column values 0, 2 and 3.
            for (int i = 0; i < tableHeader.Adapter.GetColumnCount(); i++)
            {
                if (tableHeader.Adapter.IsColumnVisible(i))
                {
                    Add(i, tableHeader.Adapter.GetHeaderLabelForColumn(i), tableHeader.Adapter.GetSizeForColumn(i), tableHeader.Adapter.GetMinSizeForColumn(i), tableHeader.Adapter.GetIsSizeRelativeForColumn(i), tableHeader.Adapter.GetIsTextCenteredForColumn(i));
                }
            }

            // Removing the old handler first keeps a reused header from raising Clicked for an
            // earlier entry. Removing a null handler has no effect.
            Clicked -= subscribedClick;
            subscribedClick = tableHeader.onClicked;
            Clicked += subscribedClick;
            // The adapter's sorted column is shown as on, and every other button is set off.
            HighlightButton(tableHeader.Adapter.GetCurrentSortedColumn());
        }


        public void Add(int column, string text, float size, float minSize, bool isSizeRelative, bool isCentered)
        {
            // The clone is placed under the prototype's parent, so it joins the same layout.
            var button = Instantiate(prototypeButton, prototypeButton.transform.parent, false);

            button.Initialize(column, text, size, minSize, isSizeRelative, isCentered);
            button.gameObject.SetActive(true);

            if (isInteractive)
            {
                button.Clicked += ButtonClicked;
            }

            buttons.Add(button);
        }

        /// <summary>
        /// The match is made on the Column value, not on list position. A column with no button
        /// leaves all buttons off.
        /// </summary>
        public void HighlightButton(int column)
        {
            if (isInteractive)
            {
                foreach (var button in buttons)
                {
                    button.IsOn = button.Column == column;
                }
            }
        }

        public void Initialize()
        {
            prototypeButton.gameObject.SetActive(false);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Nothing is highlighted when Clicked has no subscribers.
        /// </summary>
        private void ButtonClicked(int column)
        {
            if (Clicked != null)
            {
                HighlightButton(column);
                Clicked?.Invoke(column);
            }
        }

        /// <summary>
        /// Destroying the game objects and clearing the list together keeps the list from holding
        /// destroyed buttons.
        /// </summary>
        private void ClearHeaderButtons()
        {
            foreach (var button in buttons)
            {
                Destroy(button.gameObject);
            }
            buttons.Clear();
        }
        #endregion
    }
}
