/*
 * Draws a level meter by colouring child Images: each of the N images owns a 1/N slice counted
 * from the last image. A lit slice is coloured green, yellow or red by its upper edge, and an
 * unlit slice is gray. Update recolours every frame, so inspector edits to value also show.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Component_MnkPlayer
{
	public class LevelsIndicator : MonoBehaviour
	{
		[SerializeField]
		Color gray;

		[SerializeField]
		Color green;

		Image[] images;

		[SerializeField]
		Color red;

		[Range(0f, 1f)]
		[SerializeField]
		float value = 0;

		[SerializeField]
		Color yellow;

		public float Value
		{
			get { return value; }

			set
			{
				this.value = value;
				OnValueChanged();
			}
		}

		void Awake()
		{
		}

		Color GetColorForLevel(float level)
		{
			if (level < 0.7f)
			{
				return green;
			}
			else
			{
				if (level < 0.9f)
				{
					return yellow;
				}
				else
				{
					return red;
				}
			}
		}

		void OnValueChanged()
		{
			if (images == null)
			{
				images = GetComponentsInChildren<Image>();
			}

			value = Mathf.Clamp01(value);

			var length = images.Length;
			var slotSize = 1f / length;

			var tolerance = 0.05f;

			// From the last to the first 
			for (var i = length - 1; i >= 0; i--)
			{
				var starting = (length - 1 - i) * slotSize;
				var ending = starting + slotSize;

				// With 5 images (slot 0.2) and value 0.3, images 4 (start 0) and 3 (start 0.2)
				// pass start + 0.05 and light green, while image 2 (start 0.4) stays gray.
				if (value > starting + tolerance)
				{
					// It's on (green, yellow, etc.)
					images[i].color = GetColorForLevel((ending));
				}
				else
				{
					images[i].color = gray;
				}
			}
		}

		void Update()
		{
			OnValueChanged();
		}
	}
}
