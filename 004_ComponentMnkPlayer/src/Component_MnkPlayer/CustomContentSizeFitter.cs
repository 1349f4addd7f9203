/*
 * Sets this RectTransform's width to the target's width plus padding, capped at maxSize, whenever
 * Unity's layout system rebuilds it. The layout system calls SetLayoutHorizontal during that
 * rebuild. Enabling the component, or a change in its own size, marks a rebuild. A
 * CustomContentSizeFitterTarget on the target calls ForceDirty when the target changes. Height is
 * left to other components, since SetLayoutVertical does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Component_MnkPlayer
{
    [ExecuteInEditMode, RequireComponent(typeof(RectTransform))]
    public class CustomContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public float maxSize;
        public float padding;

        [System.NonSerialized] private RectTransform m_Rect;
        private RectTransform rectTransform
        {
            get
            {
                if (m_Rect == null)
                    m_Rect = GetComponent<RectTransform>();
                return m_Rect;
            }
        }

        /// <summary>
        /// Marks the width as driven by this component, so it can't be edited by hand in the
        /// Inspector; it is cleared on disable to hand the width back.
        /// </summary>
        private DrivenRectTransformTracker m_Tracker;
        [SerializeField] private RectTransform target;

        public void ForceDirty()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
        }

        public void SetLayoutHorizontal()
        {
            if (target == null)
            {
                return;
            }

            m_Tracker.Clear();
            m_Tracker.Add(this, rectTransform, DrivenTransformProperties.SizeDeltaX);

            // Example: a target 200 wide with padding 40 and maxSize 320 gives 240; a 300-wide
            // target gives 320, the cap.
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
                Mathf.Min(maxSize, target.rect.width + padding));
        }

        public void SetLayoutVertical()
        {
        }

        protected override void OnDisable()
        {
            m_Tracker.Clear();
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            SetDirty();
        }

        private void SetDirty()
        {
            if (IsActive())
            {
                LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            }
        }
    }
}
