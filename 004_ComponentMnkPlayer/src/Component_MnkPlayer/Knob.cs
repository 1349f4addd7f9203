/*
 * Turns pointer drags into a value between minValue and maxValue along a rotary arc. OnDrag maps
 * the pointer's angle around the knob to a value and sets Value. The Value setter clamps it, turns
 * the rotator, shows the truncated integer and raises Changed; OnEndDrag then raises OnEditEnd
 * with the final value.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Component_MnkPlayer
{
	public class Knob : MonoBehaviour, IDragHandler, IEndDragHandler
	{
		public FloatUnityEvent Changed;
		public FloatUnityEvent OnEditEnd;

		float value = 0;

		[SerializeField]
		Text label;

		[SerializeField]
		float maxAngle = 225;

		[SerializeField]
		float  maxValue = 20;

		[SerializeField]
		float minAngle = -45;

		[SerializeField]
		float minValue = 0;

		[SerializeField]
		Transform rotator;

		public float Value { get { return value; } set { this.value = value; OnValueChanged(); } }

		public void OnDrag(PointerEventData eventData)
		{
			var raw = Mathf.Atan2(eventData.position.x - transform.position.x, eventData.position.y - transform.position.y) * Mathf.Rad2Deg;
			var gap = (360f - (maxAngle - minAngle)) / 2f;
			// Wraps raw into a 360-degree window starting gap degrees before minAngle, so the dead
			// zone outside the arc is split evenly between both ends; with the defaults (-45 to
			// 225, gap 45) raw lands in -90..270, and a pointer at -80 clamps to -45.
			raw = Mathf.Repeat(raw - minAngle + gap, 360f) - gap + minAngle;
			var angle = (Mathf.Clamp(raw, minAngle, maxAngle) - minAngle) / (maxAngle - minAngle);

			Value = Mathf.Lerp(minValue, maxValue, angle);
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			OnEditEnd.Invoke(Value);
		}

		void OnValueChanged()
		{
			value = Mathf.Clamp(value, minValue, maxValue);

			float angle = (value - minValue) / (maxValue - minValue);

			Vector3 eul = rotator.localEulerAngles;
			rotator.localEulerAngles = new Vector3(eul.x, eul.y, -Mathf.Lerp(minAngle, maxAngle, angle));
			
			label.text = ((int)value).ToString();

			Changed.Invoke(value);
		}

		[Serializable]
		public class FloatUnityEvent : UnityEngine.Events.UnityEvent<float>
		{
		}
	}
}
