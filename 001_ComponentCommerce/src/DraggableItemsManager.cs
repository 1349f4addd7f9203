/*
 * Coordinates dragging within a scrolled list: Initialize wires the drop area's scroll callbacks
 * to the scroller, and OnCustomAction handles beginDrag, updateDrag and endDrag in that order.
 * Beginning a drag clones the item as a half-transparent copy under the drop area, gathers the
 * list contents and makes every list entry non-interactive. Updates move the marker; ending hides
 * it, destroys the copy and restores interaction. The static flag lets other code know whether a
 * drag is in progress.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce
{
	public class DraggableItemsManager : MonoBehaviour
	{
		[SerializeField]
		private DraggableDropArea draggableDropArea = null;
		[SerializeField]
		private StudioScrollController scroller = null;
		[SerializeField]
		private float draggableScrollSensitivity = 1.5f;

        /// <summary>
        /// Set on beginDrag and cleared on endDrag; being static, it is shared by every instance.
        /// </summary>
        public static bool IsItemBeingDragged {get; private set;}

        private RectTransform draggableDropAreaRect;
		private RectTransform contentArea;
		private DraggableItem currentItemDragged;

		public void Initialize()
		{
			draggableDropAreaRect = (RectTransform)draggableDropArea.transform;
			draggableDropArea.OnPointerBottomScroll = OnScrollingDown;
			draggableDropArea.OnPointerTopScrollArea = OnScrollingUp;
		}

		private void OnScrollingDown(float strength)
		{
			var pos = scroller.GetEnhancedScroller().ScrollRect.verticalNormalizedPosition;
			// Bottom-zone strength is 1 at the zone's top edge and 0 at its bottom, so 1 -
			// strength scrolls faster nearer the bottom. Example: sensitivity 1.5, strength 0.2
			// and a 0.02 s frame move the position down by 0.024.
			pos -= draggableScrollSensitivity * (1f - strength) * Time.deltaTime;
			scroller.GetEnhancedScroller().ScrollRect.verticalNormalizedPosition = Mathf.Max(0f, pos);
		}

		private void OnScrollingUp(float strength)
		{
			var pos = scroller.GetEnhancedScroller().ScrollRect.verticalNormalizedPosition;
			// Top-zone strength grows toward the top edge, so scrolling speeds up as the cursor
			// rises; the result is capped at 1, the top of the list.
			pos += draggableScrollSensitivity * strength * Time.deltaTime;
			scroller.GetEnhancedScroller().ScrollRect.verticalNormalizedPosition = Mathf.Min(1f, pos);
		}

		public void OnCustomAction(string actionName, object item)
		{
			if (actionName == "beginDrag")
			{
				DraggableItem currentItem = (DraggableItem)item;
				currentItemDragged = CreateDraggableDummy(currentItem);
				// Collected before any updateDrag arrives, since marker updates read this list.
				draggableDropArea.SetContentArea(scroller.GetEnhancedScroller().ScrollRect.content);
				scroller.GetAllChildren<ScrollObject>().ToList().ForEach(p => p.SetInteractive(false));
				currentItemDragged.GetComponent<ScrollObject>().SetInteractive(false);
				IsItemBeingDragged = true;
			}
			else if (actionName == "updateDrag")
			{
				draggableDropArea.UpdateMarkerPosition(Input.mousePosition, scroller.GetEnhancedScroller().ScrollRect.content);
			}
			else if (actionName == "endDrag")
			{
				draggableDropArea.ToogleMarker(false);
				// endDrag needs a prior beginDrag, since it uses the copy stored there.
				Destroy(currentItemDragged.gameObject);
                IsItemBeingDragged = false;
				scroller.GetAllChildren<ScrollObject>().ToList().ForEach(p => p.SetInteractive(true));
			}
		}

		private DraggableItem CreateDraggableDummy(DraggableItem currentSelected)
		{
			DraggableItem newObject = Instantiate(currentSelected, draggableDropAreaRect);
			newObject.Initialize();
			newObject.SetItemAsDummy(true);

			CanvasGroup canvasGroup = newObject.GetComponent<CanvasGroup>();
			RectTransform draggableRectTransform = newObject.GetComponent<RectTransform>();
			RectTransform itemRectTransform = currentSelected.GetComponent<RectTransform>();

			canvasGroup.blocksRaycasts = true;
			canvasGroup.alpha = 0.5f;
			draggableRectTransform.anchorMin = itemRectTransform.anchorMin;
			draggableRectTransform.anchorMax = itemRectTransform.anchorMax;
			draggableRectTransform.anchoredPosition = itemRectTransform.anchoredPosition;
			draggableRectTransform.sizeDelta = itemRectTransform.sizeDelta;
			// The copy takes the original's data object, so its drag events go through the same
			// OnCustomAction as the original's.
			newObject.GetComponent<ScrollObject>().SetData(currentSelected.GetComponent<ScrollObject>().CurrentData);
			newObject.SetScrollData(currentSelected.GetComponent<ScrollObject>().CurrentData);

			// With the pivot at the grab point, the copy, whose position tracks the mouse, keeps
			// the cursor where it was grabbed; a click at the item's center gives a pivot of (0.5,
			// 0.5).
			draggableRectTransform.pivot = ScreenCoordinatesToLocalRect((RectTransform)newObject.transform, Input.mousePosition);
			return newObject;
		}

		private Vector2 ScreenCoordinatesToLocalRect(RectTransform rect, Vector2 screenPos)
		{
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, Input.mousePosition, null, out var localCursor);
			return Rect.PointToNormalized(rect.rect, localCursor);
		}
	}
}
