/*
 * Shows a drop marker over a list while an item is dragged, and reports when the pointer sits in
 * the top or bottom scroll zone. SetContentArea must run first to collect the list's draggable
 * children and the spacing between the first two. UpdateMarkerPosition then snaps the marker to
 * the gap nearest the cursor, and Update fires the scroll callbacks each frame while the marker is
 * shown.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce
{
	public class DraggableDropArea : MonoBehaviour
	{
		[SerializeField]
		private RectTransform marker = null;
		[SerializeField]
		private RectTransform topScrollArea = null;
		[SerializeField]
		private RectTransform botScrollArea = null;

		private bool isDisplayingMarker = false;
		private float distance = 0f;

		private List<RectTransform> contents;
		private List<float> contentPositions;
		/// <summary>
		/// Both must be assigned before the marker is first shown, because Update calls them
		/// directly.
		/// </summary>
		public Action<float> OnPointerBottomScroll, OnPointerTopScrollArea;

		public void SetContentArea(RectTransform contentArea)
		{
			contents = contentArea.GetComponentsInChildren<DraggableItem>().Select(t => (RectTransform)t.transform).ToList();
			// Spacing is the y offset from the first child to the second; with zero or one child
			// it is 0.
			distance = contents.Count > 1 ? contents[1].anchoredPosition.y - contents[0].anchoredPosition.y : 0;
		}

		public void UpdateMarkerPosition(Vector2 screenPosition, RectTransform contentArea)
		{
			// With one item or none, or with the mouse outside this area, the marker is hidden and
			// nothing else changes.
			if (contents.Count <= 1 || !RectTransformUtility.RectangleContainsScreenPoint((RectTransform)transform, Input.mousePosition))
			{
				ToogleMarker(false);
				return;
			}
			else
			{
				ToogleMarker(true);
			}
			// Slots sit half a spacing before each item, plus one a spacing past the last, giving
			// one slot per gap including both ends. Example: items at y 0, -100, -200 give spacing
			// -100 and slots 50, -50, -150, -250.
			contentPositions = contents.Select(t => ((RectTransform)t.transform).anchoredPosition.y - (distance / 2)).ToList();
			contentPositions.Add(contentPositions.Last() + distance);
			RectTransformUtility.ScreenPointToLocalPointInRectangle(contentArea, screenPosition, null, out var listPosition);
			var newPosition = marker.anchoredPosition;
			// Snapping works in content coordinates; adding the content area's offset moves the
			// result into the marker's space.
			newPosition.y = SnapToPosition(listPosition, contentPositions) + contentArea.anchoredPosition.y;
			marker.anchoredPosition = newPosition;
		}

		/// <summary>
		/// Compares world positions with the current mouse position; returns the nearest item above
		/// the mouse first, then the nearest below, either being null when none exists.
		/// </summary>
		public RectTransform[] GetElementInBetweenPosition(Vector2 position, RectTransform contentArea)
		{
			var items = contentArea.GetComponentsInChildren<DraggableItem>().Select(t => (RectTransform)t.transform).ToList();
			var beforeElement = items.Where(r => r.position.y < Input.mousePosition.y).OrderBy(r => Vector3.Distance(r.position, Input.mousePosition)).FirstOrDefault();
			var afterElement = items.Where(r => r.position.y > Input.mousePosition.y).OrderBy(r => Vector3.Distance(r.position, Input.mousePosition)).FirstOrDefault();
			return new RectTransform[] { afterElement, beforeElement };
		}

		private bool IsPositionAtBottom(Vector2 pos)
		{
			return RectTransformUtility.RectangleContainsScreenPoint(botScrollArea, pos);
		}

		private bool IsPositionAtTop(Vector2 pos)
		{
			return RectTransformUtility.RectangleContainsScreenPoint(topScrollArea, pos);
		}

		public void ToogleMarker(bool value)
		{
			marker.gameObject.SetActive(value);
			isDisplayingMarker = value;
		}

		private float SnapToPosition(Vector2 pos, List<float> list)
		{
			// Sorting by descending distance and taking the last entry picks the closest slot; on
			// a tie the later slot in the list wins.
			return (list.OrderByDescending(p => Mathf.Abs(p - pos.y)).Last());
		}

		private float ComputeScrollingStrenght(RectTransform rect, Vector2 coordinates)
		{
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, Input.mousePosition, null, out var localCursor);
			// Gives the cursor's normalized height within the zone, from 0 at its bottom edge to 1
			// at its top.
			return Mathf.Abs(Rect.PointToNormalized(rect.rect, localCursor).y);
		}

		private void Update()
		{
			if (isDisplayingMarker)
			{
				if (IsPositionAtBottom(Input.mousePosition))
				{
					OnPointerBottomScroll(ComputeScrollingStrenght(botScrollArea, Input.mousePosition));
				}
				else if (IsPositionAtTop(Input.mousePosition))
				{
					OnPointerTopScrollArea(ComputeScrollingStrenght(topScrollArea, Input.mousePosition));
				}
			}
		}
	}
}
