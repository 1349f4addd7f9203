/*
 * List entry that starts a drag by notifying listeners; a copy marked as a dummy then follows the
 * mouse each frame, reports update and end events through its scroll data, and destroys itself
 * when the left button is released.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Component_Commerce
{
	[RequireComponent(typeof(CanvasGroup))]
	public class DraggableItem : MonoBehaviour, IBeginDragHandler, IDragHandler
	{
		private bool isObjectBeginDragged = false;
		private ScrollObjectData scrollData = null;
		private bool isObjectSelect = false;
		public Action<string, object> OnCustomAction;
		public Action<DraggableItem> OnBeginDragItem;

		public void Initialize()
		{
		}

		public void SetItemAsDummy(bool value)
		{
			// Any call, whatever the argument, makes Update move this object with the mouse.
			isObjectBeginDragged = true;
		}

		public ScrollObjectData GetScrollData()
		{
			return scrollData;
		}

		public void SetScrollData(ScrollObjectData value)
		{
			scrollData = value;
		}

		private DraggableItem CreateDraggableCopy(RectTransform parent)
		{
			DraggableItem newObject = Instantiate(this, parent);
			return newObject;
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			// Only notifies; creating the moving copy is left to the handlers, such as the
			// manager's beginDrag action.
			OnBeginDragItem?.Invoke(this);
			OnCustomAction?.Invoke("beginDrag", this);
		}

		public void OnDrag(PointerEventData eventData)
		{
		}

		private void Update()
		{
			if (isObjectBeginDragged)
			{
				transform.position = Input.mousePosition;
				// Events are sent only when scroll data was set, with this object's ScrollObject
				// component as the sender.
				if (scrollData != null) scrollData.OnCustomAction?.Invoke("updateDrag", GetComponent<ScrollObject>());
				if (Input.GetMouseButtonUp(0))
				{
					if (scrollData != null) scrollData.OnCustomAction?.Invoke("endDrag", GetComponent<ScrollObject>());
					if (isObjectBeginDragged) Destroy(gameObject);
				}
			}
		}
	}
}
