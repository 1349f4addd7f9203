/*
 * Text that reports its preferred width as its minimum, so layouts cannot shrink it.
 */
using UnityEngine.UI;

namespace Component_MnkEditor
{
    public class TextWithoutShrink : Text
    {
        public override float minWidth
        {
            get { return this.preferredWidth; }
        }
    }
}
