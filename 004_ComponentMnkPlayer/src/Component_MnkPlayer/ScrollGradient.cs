/*
 * Fades an edge gradient over a horizontal ScrollRect. The gradient is hidden when the content
 * fits, and it fades out as the scroll nears its own edge.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Component_MnkPlayer
{
    public class ScrollGradient : MonoBehaviour
    {
        public CanvasGroup canvasGroup;
        public bool left;
        public ScrollRect scrollRect;
        private RectTransform innerRectTransform;
        private RectTransform outerRectTransform;

        public void Awake()
        {
            innerRectTransform = scrollRect.content.GetComponent<RectTransform>();
            // The content's parent is taken as the visible area.
            outerRectTransform = scrollRect.content.parent.GetComponent<RectTransform>();
        }

        public void Update()
        {
            if (innerRectTransform.rect.width > outerRectTransform.rect.width)
            {
                float t = scrollRect.horizontalNormalizedPosition;

                if (left)
                {
                    // Fades over the last 10% of travel: t 0.05 gives alpha 0.5 on the left, and t
                    // 0.95 gives 0.5 on the right.
                    canvasGroup.alpha = t > 0.1f ? 1f : t / 0.1f;
                }
                else
                {
                    canvasGroup.alpha = t < 0.9f ? 1f : 1f - (t - 0.9f) / 0.1f;
                }
            }
            else
            {
                canvasGroup.alpha = 0f;
            }
        }
    }
}
