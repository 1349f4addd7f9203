/*
 * One scroller entry, holding the cell prefab to build, its height, a payload and the selection
 * and custom-action handlers.
 */
using System;

namespace Component_Commerce
{
    public class ScrollObjectData
    {
        public ScrollObject ItemReference;
        public float ElementHeight;

        public object Data;

        public Action<object> OnSelected;
        public Action<string, object> OnCustomAction;
    }
}
