/*
 * Every frame after other updates, resizes and moves this rect so it spans the vertical gap
 * between the lower edge of top and the upper edge of bottom. The half-size arithmetic treats each
 * anchoredPosition as the rect's centre.
 */
using UnityEngine;

namespace Component_DorderiaPlayer {
    public class HelpMiddle : MonoBehaviour {
        [SerializeField]
        private RectTransform top;

        [SerializeField]
        private RectTransform bottom;

        private void LateUpdate() {
            var rt = GetComponent<RectTransform>();

            var topY = top.anchoredPosition.y - top.sizeDelta.y * 0.5f;
            var bottomY = bottom.anchoredPosition.y + bottom.sizeDelta.y * 0.5f;

            // For example, top at y -50 with height 100 gives topY -100, and bottom at y -400 with
            // height 100 gives bottomY -350; h is 350 - 100 = 250, and the new centre y is -350 +
            // 125 = -225.
            var h = -bottomY - -topY;
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, h);

            var y = bottomY + h * 0.5f;
            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, y);
        }
    }
}
