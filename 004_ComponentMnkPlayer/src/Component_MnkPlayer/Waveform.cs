/*
 * Draws a waveform as a row of vertical bars, one per stored value, followed by a flat line across
 * the remaining width. A press inside bounds becomes a seek fraction from 0 to 1. Each data change
 * marks the graphic dirty so OnPopulateMesh rebuilds the mesh. GetMaxCount tells callers how many
 * bars fit in bounds.
 */
using System.Collections.Generic;
using Component_MusicView.Helpers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Component_MnkPlayer {
	public class Waveform : Graphic, IPointerDownHandler {
		private readonly List<float> data = new List<float>();
		private const float BarWidth = 4f;
		private const float BarPadding = 2f;
		private const float BarSpacing = 6f;
		private const float LineHeight = 8f;

		public Sprite BlankSprite;
		public Knob.FloatUnityEvent Seek;
		public Sprite WaveformSprite;

		[SerializeField]
		private RectTransform bounds;

		public override Texture mainTexture {
			get { return this.WaveformSprite != null ? this.WaveformSprite.texture : null; }
		}

		public void AddCustomData(float value) {
			this.data.Add(value);
			SetAllDirty();
		}

		public void ClearCustomData() {
			this.data.Clear();
			SetAllDirty();
		}

		public int GetMaxCount() {
			// Rounds up: bounds 300 wide fit 50 bars at 6 units each.
			return Mathf.CeilToInt(bounds.rect.width / BarSpacing);
		}

		public void OnPointerDown(PointerEventData eventData) {
			// Get event data in local rect coordinates
			Vector2 localEventPoint;
			// Presses that cannot be mapped into bounds' plane are ignored.
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(this.bounds, eventData.position, eventData.pressEventCamera, out localEventPoint)) {
				return;
			}

			// This is a percentage
			float rectWidth = this.bounds.rect.width;
			// Maps local x from −width/2 to 0 and from +width/2 to 1, which matches a centered
			// pivot: width 300 and x −75 give 0.25.
			float p = (localEventPoint.x + rectWidth / 2) / rectWidth;
			p = Mathf.Clamp01(p);

			this.Seek.Invoke(p);
			Sounds.Tap();
		}

		public void SetCustomData(float[] values) {
			this.data.Clear();
			this.data.AddRange(values);
			SetAllDirty();
		}

		protected override void OnPopulateMesh(VertexHelper vertexHelper) {
			vertexHelper.Clear();
			Rect r = GetPixelAdjustedRect();

			int maxCount = GetMaxCount();
			// Values beyond what fits in bounds are not drawn.
			int upperBound = Mathf.Min(this.data.Count, maxCount);

			for (int i = 0; i < upperBound; ++i) {
				DrawBar(vertexHelper, i, this.data[i], r);
			}

			// The line starts just after the last bar plus padding: 10 bars start it at 62.
			float lineStartX = upperBound > 0 ? upperBound * BarSpacing + BarPadding : 0f;
			DrawHorizontalLine(vertexHelper, lineStartX, r);
		}

		protected override void Start() {
			// With legacy generation off, Unity builds the mesh through
			// OnPopulateMesh(VertexHelper).
			base.useLegacyMeshGeneration = false;
		}

		private void DrawBar(VertexHelper vh, int i, float v, Rect rect) {
			float x = i * BarSpacing;

			// 2% min height
			float p = Mathf.Max(v, 0.02f);
			float h = rect.height * p;
			float y = rect.height / 2 - h / 2;

			vh.DrawSprite(this.WaveformSprite,
				rect.min + new Vector2(x + BarPadding, y + h / 2),
				new Vector2(BarWidth, h),
				this.color);
		}

		private void DrawHorizontalLine(VertexHelper vh, float lineStartX, Rect rect) {
			// When the bars already fill the width, no line is drawn.
			if (lineStartX >= rect.width) {
				return;
			}

			vh.DrawLineH(
				rect.min + new Vector2(lineStartX, rect.height / 2),
				rect.width - lineStartX,
				LineHeight,
				this.color,
				this.BlankSprite
			);
		}
	}
}
