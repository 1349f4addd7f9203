namespace Component_Commerce
{
    /// <summary>
    /// One row of the class tree: a node of the tree, or the button that creates a node of
    /// nodeType under the row's parent.
    /// </summary>
    public class TreeScrollButtonData : ScrollObjectData
    {
        public bool isCreateButton;
        /// <summary>
        /// True when the node's children are drawn under it.
        /// </summary>
        public bool isCollapsed;
        public bool isGreyedOut;
        public bool isSelected;
        public string text;
        public ClassNodeType nodeType;
    }
}
