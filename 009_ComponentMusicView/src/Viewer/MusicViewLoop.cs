using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Component_MusicView.Viewer
{
    /// <summary>
    /// The looped range of the strip: a region over the looped measures with a handle at each
    /// edge, in the coordinates of the strip's content. Dragging a handle asks the view to move
    /// that edge to the measure under it (RequestChange); the view answers with Show.
    /// </summary>
    public class MusicViewLoop : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField]
        private RectTransform endHandle;

        /// <summary>
        /// How quickly a range shown without "instant" reaches its place: the part of the way
        /// covered in a second.
        /// </summary>
        [SerializeField]
        private float moveSpeed = 12f;

        [SerializeField]
        private RectTransform region;

        [SerializeField]
        private RectTransform startHandle;

        private Direction draggedEdge;
        private float draggedX;
        private float endX;
        private bool handlesVisible = true;
        private bool isDragging;
        private bool isShown;
        private MusicView musicView;
        private float startX;
        private float targetEndX;
        private float targetStartX;

        public event Action<Direction, int> RequestChange;

        public enum Direction
        {
            Start,
            End
        }

        public bool IsDragging
        {
            get { return isDragging; }
        }

        /// <summary>
        /// Moves the edge being dragged along with content that scrolled by deltaX (in the units
        /// of the content's position) under a pointer that held still.
        /// </summary>
        public void ForceDraggingHandleToMove(float deltaX)
        {
            if (!isDragging)
            {
                return;
            }

            draggedX += deltaX * musicView.TouchAdjustmentInner / musicView.TouchAdjustmentOuter;
            DragTo(draggedX);
        }

        public void Hide()
        {
            isShown = false;
            isDragging = false;
            Apply();
        }

        public void Initialize(MusicView musicView)
        {
            this.musicView = musicView;
            Hide();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!isShown || !handlesVisible || eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            Vector2 local;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent as RectTransform, eventData.position, null, out local);
            draggedEdge = Mathf.Abs(local.x - startX) <= Mathf.Abs(local.x - endX) ? Direction.Start : Direction.End;
            draggedX = draggedEdge == Direction.Start ? startX : endX;
            isDragging = true;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!isDragging)
            {
                return;
            }

            DragTo(draggedX + eventData.delta.x * musicView.TouchAdjustmentInner);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // The dragged edge goes back to the edge of the range the view chose.
            isDragging = false;
            Apply();
        }

        public void SetHandlesVisible(bool visible)
        {
            handlesVisible = visible;
            Apply();
        }

        /// <summary>
        /// Shows the range from startX to endX, at once or moving there from where it is.
        /// </summary>
        public void Show(float startX, float endX, bool instant)
        {
            targetStartX = startX;
            targetEndX = endX;
            if (instant || !isShown)
            {
                this.startX = startX;
                this.endX = endX;
            }

            isShown = true;
            Apply();
        }

        private void Apply()
        {
            region.gameObject.SetActive(isShown);
            startHandle.gameObject.SetActive(isShown && handlesVisible);
            endHandle.gameObject.SetActive(isShown && handlesVisible);

            float start = isDragging && draggedEdge == Direction.Start ? draggedX : startX;
            float end = isDragging && draggedEdge == Direction.End ? draggedX : endX;
            region.anchoredPosition = new Vector2(start, region.anchoredPosition.y);
            region.sizeDelta = new Vector2(Mathf.Max(end - start, 0f), region.sizeDelta.y);
            startHandle.anchoredPosition = new Vector2(start, startHandle.anchoredPosition.y);
            endHandle.anchoredPosition = new Vector2(end, endHandle.anchoredPosition.y);
        }

        private void DragTo(float x)
        {
            draggedX = x;
            Apply();

            int measureNumber;
            if (musicView.GetMeasureAtPosition(draggedX, out measureNumber) != null && RequestChange != null)
            {
                RequestChange(draggedEdge, measureNumber);
            }
        }

        private void Update()
        {
            if (!isShown || (Mathf.Approximately(startX, targetStartX) && Mathf.Approximately(endX, targetEndX)))
            {
                return;
            }

            float t = 1f - Mathf.Exp(-moveSpeed * Time.unscaledDeltaTime);
            startX = Mathf.Abs(targetStartX - startX) < 0.5f ? targetStartX : Mathf.Lerp(startX, targetStartX, t);
            endX = Mathf.Abs(targetEndX - endX) < 0.5f ? targetEndX : Mathf.Lerp(endX, targetEndX, t);
            Apply();
        }
    }
}
