/*
 * Drives an EnhancedScroller as its delegate from a list of ScrollObjectData. Load replaces the
 * list and reloads, and the scroller then asks for the entry count, each entry's ElementHeight as
 * its size, and a cell view built from the entry's ItemReference, which receives the entry through
 * SetData. The delegate and the recycle hook are assigned in Start, and each recycled cell gets
 * ClearData.
 */
using System;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine;

namespace Component_Commerce
{
    public class StudioScrollController : MonoBehaviour, IEnhancedScrollerDelegate
    {
        #region Variables

        [SerializeField] private EnhancedScroller scroller;

        /// <summary>
        /// Indexed by the scroller's dataIndex, so it must not change between a reload and the
        /// callbacks that follow.
        /// </summary>
        private readonly List<ScrollObjectData> data = new List<ScrollObjectData>();

        #endregion


        #region Script API

        public EnhancedScroller GetEnhancedScroller()
        {
            return scroller;
        }

        /// <summary>
        /// The default GetComponentsInChildren skips inactive objects, so only active cells under
        /// the scroll content are returned.
        /// </summary>
        public T[] GetAllChildren<T>()
        {
            return scroller.ScrollRect.content.GetComponentsInChildren<T>();
        }

        #endregion

        #region Mono Behaviour API

        private void Start()
        {
            scroller.Delegate = this;

            // A cell leaving view is reset through its ClearData before it is reused for another
            // entry.
            scroller.cellViewWillRecycle = RecycleCell;
        }


        private void RecycleCell(EnhancedScrollerCellView cellView)
        {
            var item = cellView as ScrollObject;
            item.ClearData();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Removes all elements from the entries list
        /// Removes all items from the scroll list
        /// </summary>
        public void Clear()
        {
            scroller.ClearAll();

            data.Clear();
        }

        public void ResetPosition()
        {
            scroller.ScrollPosition = 0;
        }

        /// <summary>
        /// Clears entries, recalculates the entries to be displayed
        /// Populates the scroll list with the new data
        /// </summary>
        /// <param name="keepPosition">Set to true if you want to keep the current scroll position</param>
        public void Load(List<ScrollObjectData> entries, bool rescaleDynamicSize = false, bool keepPosition = true)
        {
            Clear();
            // The position is read after Clear has run, and it is restored once the new data is
            // loaded.
            var position = keepPosition ? scroller.ScrollPosition : 0f;
        
            foreach (var element in data)
            {
                element.ElementHeight = 0f;
            }

            // Entries are appended by reference, so changing an entry's ElementHeight later alters
            // the size reported for it.
            data.AddRange(entries);

            // Without rescaling, a single reload uses the heights already stored in the entries.
            if (rescaleDynamicSize)
            {
                ResizeScroller();
            }
            else
            {
                scroller.ReloadData();
            }
            scroller.ScrollPosition = position;
        }


        /// <summary>
        /// The rect height is set to float.MaxValue around one reload and a forced canvas update.
        /// The original size is then restored, and the scroller is reloaded twice more.
        /// </summary>
        private void ResizeScroller()
        {
            var rectT = scroller.GetComponent<RectTransform>();
            var originalSize = rectT.sizeDelta;
            rectT.sizeDelta = new Vector2(originalSize.x, float.MaxValue);

            scroller.ReloadData();
            Canvas.ForceUpdateCanvases();

            rectT.sizeDelta = originalSize;

            scroller.ReloadData();
            scroller.ReloadData();
        }
        #endregion

        #region Delegate

        /// <summary>
        /// The scroller creates cells only for indexes below this count.
        /// </summary>
        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            return data.Count;
        }

        /// <summary>
        /// A zero height, such as one never set, gives the entry no visible space.
        /// </summary>
        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            return data[dataIndex].ElementHeight;
        }
        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            // The cast assumes every ItemReference prefab derives from ScrollObject. The object is
            // activated before SetData so the cell is visible when its content is filled.
            var item = scroller.GetCellView(data[dataIndex].ItemReference) as ScrollObject;

            item.gameObject.SetActive(true);

            item.SetData(data[dataIndex]);
            return item;
        }

        #endregion
    }
}
