/*
 * Sets the header's height and moves it up by half that height; for value 120 the height becomes
 * 120 and the y position 60.
 */
using UnityEngine;

namespace Component_MnkPlayer
{
    [RequireComponent(typeof(RectTransform))]
    public class HeaderAdjustment : MonoBehaviour
    {
        public void SetHeight(float value)
        {
            RectTransform rectTransform = GetComponent<RectTransform>();
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, value / 2f);
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, value);
        }
    }
}
