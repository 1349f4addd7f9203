/*
 * Draws one row of the class tree from the data the scroll list hands it and turns the row's
 * clicks and drag into the callbacks that data carries. SetData must run before the buttons do
 * anything. ClearData empties the row so a reused row points at no node.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce
{
    /// <summary>
    /// Row of the class tree. Selecting it opens the node in the editor (or creates the node for a
    /// create row), its arrow shows or hides the children, and dropping it after a drag reports
    /// the node as moved.
    /// </summary>
    [RequireComponent(typeof(LayoutElement))]
    [RequireComponent(typeof(CanvasGroup))]
    public class TreeButtonData : ScrollObject
    {
        [SerializeField] private Text label;
        [SerializeField] private Button selectButton;
        [SerializeField] private Button collapseButton;
        [SerializeField] private Text collapseLabel;
        [SerializeField] private LayoutElement indentation;
        [SerializeField] private GameObject selectedMark;
        [SerializeField] private float indentationPerLevel = 24f;

        private TreeScrollButtonData treeData;

        public TreeObject CurrentTreeObject { get; private set; }

        public bool IsAddButton { get; private set; }

        private void Awake()
        {
            // The drag component is optional, and without it the row can't be moved.
            var draggable = GetComponent<Draggable>();
            if (draggable != null)
            {
                draggable.onEndDrag += OnMoved;
            }
        }

        public override void SetData(ScrollObjectData objectData)
        {
            base.SetData(objectData);
            // Any other data type throws here.
            treeData = (TreeScrollButtonData)objectData;
            CurrentTreeObject = treeData.Data as TreeObject;
            IsAddButton = treeData.isCreateButton;

            // The order the row is drawn with is the one a drag moves it from.
            if (CurrentTreeObject != null)
            {
                CurrentTreeObject.prev_num_order = CurrentTreeObject.num_order;
            }

            // A create row labelled "Module" reads "+ New Module".
            label.text = IsAddButton ? "+ New " + treeData.text : treeData.text;
            label.fontStyle = treeData.isSelected ? FontStyle.Bold : FontStyle.Normal;
            // The indentation grows with the node type's numeric value: a value of 2 gives 48
            // units at the default 24 per level.
            indentation.minWidth = (int)treeData.nodeType * indentationPerLevel;
            indentation.preferredWidth = indentation.minWidth;
            selectedMark.SetActive(treeData.isSelected);
            // Greyed-out rows are drawn at half opacity.
            GetComponent<CanvasGroup>().alpha = treeData.isGreyedOut ? 0.5f : 1f;

            // The arrow only appears on real nodes whose type can hold children.
            var canHoldChildren = !IsAddButton && CurrentTreeObject != null && CurrentTreeObject.childNodeType != ClassNodeType.None;
            collapseButton.gameObject.SetActive(canHoldChildren);
            collapseLabel.text = treeData.isCollapsed ? "-" : "+";

            // Create rows stay where they are.
            var draggable = GetComponent<Draggable>();
            if (draggable != null)
            {
                draggable.enabled = !IsAddButton;
            }
        }

        public override void ClearData()
        {
            treeData = null;
            CurrentTreeObject = null;
            IsAddButton = false;
        }

        /// <summary>
        /// Only the two buttons change, and dragging stays as SetData set it.
        /// </summary>
        public override void SetInteractive(bool value)
        {
            selectButton.interactable = value;
            collapseButton.interactable = value;
        }

        public void ButtonSelect()
        {
            if (treeData != null && treeData.OnSelected != null)
            {
                treeData.OnSelected(treeData.Data);
            }
        }

        public void ButtonCollapse()
        {
            if (treeData != null && treeData.OnCustomAction != null)
            {
                // Passes the state the row should take, the opposite of how it is drawn.
                treeData.OnCustomAction("CollapseToggle", !treeData.isCollapsed);
            }
        }

        private void OnMoved()
        {
            if (treeData != null && treeData.OnCustomAction != null)
            {
                // Passes the node, whose prev_num_order still holds the order it was drawn with.
                treeData.OnCustomAction("Moved", CurrentTreeObject);
            }
        }
    }
}
