/*
 * Turns left-button clicks into a Tapped event carrying the click position in this RectTransform's
 * local space. A null camera is the value Unity expects for a Screen Space Overlay canvas.
 */
using System;
using Component_MusicView.Viewer;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Component_MnkPlayer {
	/** <summary> MonoBehaviour for detecting touch gestures on the PageView </summary> */
	public class PageViewContent : MonoBehaviour, IPointerClickHandler {
		[Serializable]
		public class Vector2UnityEvent : UnityEngine.Events.UnityEvent<Vector2> {
		}

		public Vector2UnityEvent Tapped;

		public void OnPointerClick(PointerEventData eventData) {
			if (eventData.button != PointerEventData.InputButton.Left) {
				return;
			}

			Vector2 pos;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(GetComponent<RectTransform>(), eventData.position, null, out pos);

			this.Tapped.Invoke(pos);
		}
	}
}
