// Stand-in for EnhancedScroller (Asset Store list view): the scroller, its cell view and delegate, compiled into Assembly-CSharp beside 001's delegates file.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedUI.EnhancedScroller
{
    /// <summary>What the scroller asks of whoever feeds it.</summary>
    public interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);

        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);

        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }

    /// <summary>A row of the list; rows are made from a prefab and reused.</summary>
    public class EnhancedScrollerCellView : MonoBehaviour
    {

        [System.NonSerialized] public int cellIndex;
        [System.NonSerialized] public int dataIndex;
        [System.NonSerialized] public bool active;

        /// <summary>The prefab this row was made from (rows are reused only for the same prefab).</summary>
        internal EnhancedScrollerCellView prefab;
    }

    /// <summary>
    /// A vertical list over a ScrollRect: ReloadData asks the delegate for every row and lays the
    /// rows out one under the other in the ScrollRect's content (and each frame again, as rows come
    /// and go); rows taken out are recycled.
    /// </summary>
    public class EnhancedScroller : MonoBehaviour
    {
        public CellViewWillRecycleDelegate cellViewWillRecycle;
        public CellViewVisibilityChangedDelegate cellViewVisibilityChanged;

        private readonly List<EnhancedScrollerCellView> activeCells = new List<EnhancedScrollerCellView>();
        private readonly List<EnhancedScrollerCellView> recycledCells = new List<EnhancedScrollerCellView>();
        private readonly List<float> offsets = new List<float>();
        private ScrollRect scrollRect;
        private float scrollPosition;
        private float contentSize;

        public IEnhancedScrollerDelegate Delegate { get; set; }

        public ScrollRect ScrollRect
        {
            get
            {
                if (scrollRect == null)
                {
                    scrollRect = GetComponent<ScrollRect>();
                }

                return scrollRect;
            }
        }

        /// <summary>Distance of the view's top from the list's top, kept within the list.</summary>
        public float ScrollPosition
        {
            get => scrollPosition;
            set
            {
                var viewport = ScrollRect != null && ScrollRect.viewport != null ? ScrollRect.viewport.rect.height : 0f;
                scrollPosition = Mathf.Clamp(value, 0f, Mathf.Max(0f, contentSize - viewport));
                if (ScrollRect != null && ScrollRect.content != null)
                {
                    var position = ScrollRect.content.anchoredPosition;
                    ScrollRect.content.anchoredPosition = new Vector2(position.x, scrollPosition);
                }
            }
        }

        /// <summary>Takes a recycled row made from that prefab, or makes a new one.</summary>
        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            var index = recycledCells.FindIndex(c => c.prefab == cellPrefab);
            EnhancedScrollerCellView cell;
            if (index >= 0)
            {
                cell = recycledCells[index];
                recycledCells.RemoveAt(index);
            }
            else
            {
                cell = Instantiate(cellPrefab);
                cell.prefab = cellPrefab;
            }

            if (ScrollRect != null && ScrollRect.content != null)
            {
                cell.transform.SetParent(ScrollRect.content, false);
            }

            return cell;
        }

        /// <summary>Recycles the rows shown and asks the delegate for all rows again.</summary>
        public void ReloadData()
        {
            RecycleAll();
            offsets.Clear();
            contentSize = 0f;
            if (Delegate == null)
            {
                return;
            }

            var count = Delegate.GetNumberOfCells(this);
            for (var dataIndex = 0; dataIndex < count; dataIndex++)
            {
                var size = Delegate.GetCellViewSize(this, dataIndex);
                var cell = Delegate.GetCellView(this, dataIndex, dataIndex);
                cell.dataIndex = dataIndex;
                cell.cellIndex = dataIndex;
                cell.active = true;
                cell.gameObject.SetActive(true);
                cell.transform.SetSiblingIndex(dataIndex);
                var rect = cell.GetComponent<RectTransform>();
                if (rect != null)
                {
                    rect.sizeDelta = new Vector2(rect.sizeDelta.x, size);
                    rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -contentSize);
                }

                offsets.Add(contentSize);
                contentSize += size;
                activeCells.Add(cell);
                cellViewVisibilityChanged?.Invoke(cell);
            }

            if (ScrollRect != null && ScrollRect.content != null)
            {
                var content = ScrollRect.content;
                content.sizeDelta = new Vector2(content.sizeDelta.x, contentSize);
            }

            ScrollPosition = scrollPosition;
        }

        /// <summary>As the layout group of the real scroller's container does, the content's active rows stand one under the other in
        /// sibling order, so a row put into the list or taken out of it (a drag's placeholder and its row) moves the rows after it.</summary>
        private void LateUpdate()
        {
            if (ScrollRect == null || ScrollRect.content == null)
            {
                return;
            }

            var top = 0f;
            foreach (Transform child in ScrollRect.content)
            {
                if (!child.gameObject.activeSelf || !(child is RectTransform row))
                {
                    continue;
                }

                if (row.anchoredPosition.y != -top)
                {
                    row.anchoredPosition = new Vector2(row.anchoredPosition.x, -top);
                }

                top += row.rect.height;
            }
        }

        /// <summary>Removes every row, shown or recycled.</summary>
        public void ClearAll()
        {
            RecycleAll();
            foreach (var cell in recycledCells)
            {
                Destroy(cell.gameObject);
            }

            recycledCells.Clear();
            offsets.Clear();
            contentSize = 0f;
        }

        private void RecycleAll()
        {
            foreach (var cell in activeCells)
            {
                cellViewWillRecycle?.Invoke(cell);
                cell.active = false;
                cell.gameObject.SetActive(false);
                recycledCells.Add(cell);
            }

            activeCells.Clear();
        }
    }
}
