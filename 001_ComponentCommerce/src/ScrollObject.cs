/*
 * The base cell view for every scroller entry. SetData stores the entry in CurrentData. ClearData
 * and SetInteractive do nothing here, so subclasses override them to render, reset or lock their
 * own widgets.
 */
using EnhancedUI.EnhancedScroller;
using UnityEngine;

namespace Component_Commerce
{
    public class ScrollObject : EnhancedScrollerCellView
    {
        public ScrollObjectData CurrentData { get; protected set; }

        public virtual void SetData(ScrollObjectData objectData)
        {
            CurrentData = objectData;
        }

        public virtual void ClearData()
        {

        }

        public virtual void SetInteractive(bool value)
        {
        }
    }
}
