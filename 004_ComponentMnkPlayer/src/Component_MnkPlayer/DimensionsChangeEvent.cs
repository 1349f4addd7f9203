using System;
using UnityEngine;
using UnityEngine.UI;

namespace Component_MnkPlayer {
	/** <summary> Adds an event to a RectTransform that is invoked when its dimensions change </summary> */
	public class DimensionsChangeEvent : MonoBehaviour {
		public Action DimensionsChanged;

		/// <summary>
		/// Called by Unity on this object's RectTransform whenever its size changes, including
		/// layout passes.
		/// </summary>
		private void OnRectTransformDimensionsChange() {
			if (this.DimensionsChanged != null) {
				this.DimensionsChanged();
			}
		}
	}
}
