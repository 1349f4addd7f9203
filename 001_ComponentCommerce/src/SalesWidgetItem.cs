/*
 * One month bar in the sales widget: a button whose image fill shows a value from 0 to 1 and whose
 * label shows the short month name. Highlight colours apply only while the button is interactive,
 * and a non-interactive item shows an empty bar. A click raises Clicked with the month number.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce {
	public class SalesWidgetItem : MonoBehaviour {
		public event Action<Int32> Clicked;

		#region Variables

		[SerializeField]
		private Button button;
		[SerializeField]
		private Image image;
		[SerializeField]
		private Text label;
		[SerializeField]
		private Color offColor;
		[SerializeField]
		private Color onColor;

		private Single value;
		private Int32 month;
		private Boolean isHighlighted;

		#endregion

		#region Properties

		public Boolean IsHighlighted {
			set {
				isHighlighted = value;
				UpdateColors();
			}
		}

		public Boolean IsInteractive {
			set {
				button.interactable = value;
				UpdateColors();
				UpdateValue();
			}
		}

		public Int32 Month {
			set {
				month = value;
				label.text = DateTimeHelper.GetShortMonthName(value);
			}
		}

		public Single Value {
			set {
				this.value = value;
				UpdateValue();
			}
		}

		#endregion

		#region Callbacks

		[UsedImplicitly]
		public void ButtonClicked() {
			Clicked?.Invoke(month);
		}

		#endregion

		private void UpdateColors() {
			label.color = isHighlighted && button.interactable ? onColor : offColor;
			image.color = isHighlighted && button.interactable ? onColor : offColor;
		}

		private void UpdateValue() {
			// Values outside 0 to 1 are clamped, so 1.4 fills fully and -0.2 shows empty.
			image.fillAmount = button.interactable ? Mathf.Clamp(value, 0, 1) : 0;
		}
	}
}
