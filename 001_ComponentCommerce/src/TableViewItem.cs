/*
 * A scroller cell that renders one table row. SetData stores the row object and its interactivity,
 * rebuilds one label per visible column from a hidden prototype using the adapter's text and
 * sizes, and takes the entry's selection and custom-action handlers. ButtonSelect and CustomAction
 * pass the row object to those handlers only while the row is interactive. ClearData, run when the
 * cell is recycled, destroys the labels and hides the highlight.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce
{
    public class TableViewItem : ScrollObject
    {
        #region Variables

        /// <summary>
        /// These are reassigned on every SetData, so they always belong to the entry currently
        /// shown.
        /// </summary>
        public Action<string, object> OnCustomAction;
        public Action<object> OnSelected;

        /// <summary>
        /// This is set from the adapter for each row object. It gates both button handlers and the
        /// background button.
        /// </summary>
        private bool isInteractive;
        private object itemData;

        [SerializeField] private Button backgroundButton;
        [SerializeField] private TableViewItemLabel prototypeLabel;
        [SerializeField] private CanvasGroup highlightCanvasGroup;

        private List<TableViewItemLabel> listLabels = new List<TableViewItemLabel>();

        #endregion

        #region Script API

        public override void SetData(ScrollObjectData tableViewData)
        {
            var tableObject = tableViewData as TableViewObjectData;

            // Initialize runs before the labels are added because its ResetGraphics destroys any
            // labels left from the previous entry.
            Initialize(tableObject.Data, tableObject.Adapter.GetShouldItemBeInteractive(tableObject.Data));

            for (int i = 0; i < tableObject.Adapter.GetColumnCount(); i++)
            {
                if (tableObject.Adapter.IsColumnVisible(i))
                {
                    Add(tableObject.Adapter.GetItemLabelForColumn(tableObject.Data, i), tableObject.Adapter.GetSizeForColumn(i), tableObject.Adapter.GetMinSizeForColumn(i), tableObject.Adapter.GetIsSizeRelativeForColumn(i), tableObject.Adapter.GetIsTextCenteredForColumn(i));
                }
            }

            // Setting the fields to null before += makes them equal to the entry's handlers, with
            // nothing carried over from earlier entries.
            OnCustomAction = null;
            OnSelected = null;
            OnSelected += tableObject.OnSelected;
            OnCustomAction += tableObject.OnCustomAction;
        }

        /// <summary>
        /// The scroller's recycle hook calls this method, so a recycled row holds no labels until
        /// its next SetData.
        /// </summary>
        public override void ClearData()
        {
            base.ClearData();

            ResetGraphics();
        }

        #endregion

        #region Methods

        private void ResetGraphics()
        {
            ClearViewLabels();

            // An alpha of 0 makes the highlight invisible.
            highlightCanvasGroup.alpha = 0.0f;
        }

        private void Add(string text, float size, float minSize, bool isSizeRelative, bool isCentered)
        {
            var cellAlignment = isCentered ? TextAnchor.MiddleCenter : TextAnchor.MiddleLeft;

            var label = Instantiate(prototypeLabel, prototypeLabel.transform.parent, false);

            label.Initialize(text, size, minSize, isSizeRelative, cellAlignment);
            label.gameObject.SetActive(true);

            listLabels.Add(label);
        }

        private void Initialize(object itemData, bool isInteractive)
        {
            this.itemData = itemData;
            this.isInteractive = isInteractive;
            // The prototype is hidden so that only the clones appear in the row.
            prototypeLabel.gameObject.SetActive(false);

            ResetGraphics();

            // The background button is optional, and without it only the flags in the handlers
            // gate input.
            if (backgroundButton != null)
            {
                backgroundButton.interactable = isInteractive;
            }
        }

        private void ClearViewLabels()
        {
            foreach (var label in listLabels)
            {
                Destroy(label.gameObject);
            }
            listLabels.Clear();
        }
        #endregion

        #region Button API

        [UsedImplicitly]
        public void ButtonSelect()
        {
            // Nothing happens for a non-interactive row, a null row object or a missing handler.
            if (isInteractive && itemData != null && OnSelected != null)
            {
                OnSelected(itemData);
            }
        }

        [UsedImplicitly]
        public void CustomAction(string id)
        {
            if (isInteractive && itemData != null && OnCustomAction != null)
            {
                OnCustomAction(id, itemData);
            }
        }
        #endregion
    }
}
