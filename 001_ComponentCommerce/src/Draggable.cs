/*
 * Lets a row in a vertical list be dragged to a new position among its siblings. OnBeginDrag
 * leaves a clone in the row's slot as a placeholder and lifts the row into its grandparent. OnDrag
 * moves the row vertically and scrolls a ScrollRect parent near its edges. OnEndDrag checks the
 * drop, moves the placeholder if the drop is valid, puts the row back at the placeholder's index
 * and destroys the clone. The row's TreeObject is rewritten during that check, before onEndDrag
 * fires, so listeners read the new parent and num_order.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// CanvasGroup is required because dragging turns off its raycast blocking.
/// </summary>
[RequireComponent(typeof(LayoutElement))]
[RequireComponent(typeof(CanvasGroup))]
public class Draggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private const bool CanChangeParent = false;
    /// <summary>
    /// Divisor of the parent's height: with a height of 500, the scroll zones start 200 units above
    /// and below the parent's position.
    /// </summary>
    private const float AUTO_SCROLL_AREA_MULTIPLIER = 2.5f;

    /// <summary>
    /// onUpdateDrag fires on every drag event; onEndDrag fires only after a drop that passed the
    /// check.
    /// </summary>
    public Action onUpdateDrag;
    public Action onEndDrag;

    Transform parentToReturnTo = null;
    GameObject placeHolder = null;
    /// <summary>
    /// Captured at drag start and changed in place by CheckIfMovementIsValid.
    /// </summary>
    Component_Commerce.TreeObject currentTreeObject;


    public void OnBeginDrag(PointerEventData eventData)
    {
        currentTreeObject = GetComponent<Component_Commerce.TreeButtonData>().CurrentTreeObject;
        parentToReturnTo = this.transform.parent;
        // The clone copies the row, this component included, and holds the slot so the layout does
        // not collapse while the row is lifted out.
        placeHolder = Instantiate(this.gameObject);
        placeHolder.transform.SetParent(parentToReturnTo);
        placeHolder.transform.SetSiblingIndex(this.transform.GetSiblingIndex());

        // Moving the row out of its container lets it follow the pointer freely; parentToReturnTo
        // keeps the way back.
        this.transform.SetParent(this.transform.parent.parent);

        // Stops the dragged row from catching raycasts, so the pointer reaches whatever lies
        // beneath it.
        GetComponent<CanvasGroup>().blocksRaycasts = false;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Only the vertical coordinate tracks the pointer; x and z stay fixed, so the row slides
        // within its column.
        this.transform.position = new Vector3(this.transform.position.x, eventData.position.y, this.transform.position.z);

        UpdateParentScrollToFollow();

        onUpdateDrag?.Invoke();
    }

    /// <summary>
    /// Checks the drop and, when valid, already writes the new parent and num_order. Allowed drops
    /// are: after a same-type row under the same parent (its order + 1, or its order when the row
    /// moves down), directly after its own parent (order 1), a Class after anything (root order + 1,
    /// or its order when the class moves down), or at index 0 for a row with parentNodeType None.
    /// </summary>
    bool CheckIfMovementIsValid()
    {
        int newIndex = GetNewSiblingIndex();
        // Dropping back onto the placeholder's own slot counts as no move.
        if (newIndex == placeHolder.transform.GetSiblingIndex())
        {
            return false;
        }

        if (newIndex - 1 >= 0)
        {
            var leftSibling = parentToReturnTo.GetChild(newIndex - 1);
            var leftSiblingTreeButton = leftSibling.GetComponent<Component_Commerce.TreeButtonData>();
            var leftSiblingTreeObject = leftSiblingTreeButton.CurrentTreeObject;

            // A left neighbour with no tree object, or one that is the add button, rejects the
            // drop.
            if (leftSiblingTreeObject == null || leftSiblingTreeButton.IsAddButton)
            {
                return false;
            }

            if (leftSiblingTreeObject.nodeType == currentTreeObject.nodeType && currentTreeObject.id != leftSiblingTreeObject.id)
            {
                // Comparing nullable ids treats two parentless rows as siblings; under this rule a
                // row can never change parent.
                if (currentTreeObject.parent?.id != leftSiblingTreeObject.parent?.id)
                {
                    return false;
                }

                currentTreeObject.parent = leftSiblingTreeObject.parent;
                // A row with order 2 dropped after a sibling with order 5 gets 5, since the rows
                // in between shift up; a row with order 7 dropped there gets 6.
                currentTreeObject.num_order = leftSiblingTreeObject.num_order + (currentTreeObject.num_order < leftSiblingTreeObject.num_order ? 0 : 1);
                return true;
            }

            if (leftSiblingTreeObject.nodeType == currentTreeObject.parentNodeType)
            {
                // The parent-type neighbour must be this row's own parent; moving under a
                // different node is refused.
                if (currentTreeObject.parent.id != leftSiblingTreeObject.id)
                {
                    return false;
                }

                currentTreeObject.parent = leftSiblingTreeObject;
                currentTreeObject.num_order = 1;
                return true;
            }

            if (currentTreeObject.nodeType == Component_Commerce.ClassNodeType.Class)
            {
                // Class rows take their order from the root of whichever row sits above the drop
                // point.
                var tempRoot = leftSiblingTreeObject.GetRoot();
                currentTreeObject.num_order = tempRoot.num_order + (currentTreeObject.num_order < tempRoot.num_order ? 0 : 1);
                return true;
            }
        }
        else
        {
            // At index 0, only rows whose parentNodeType is None may land, and they become first
            // with order 1.
            if (currentTreeObject.parentNodeType == Component_Commerce.ClassNodeType.None)
            {
                currentTreeObject.num_order = 1;
                return true;
            }
        }

        return false;
    }

    void UpdateParentScrollToFollow()
    {
        // After OnBeginDrag the parent is the original container's parent, so this looks for a
        // ScrollRect one level above the list.
        var parentScroll = this.transform.parent.GetComponent<ScrollRect>();
        if (parentScroll != null)
        {
            var upperThreshold = this.transform.parent.GetComponent<RectTransform>().position.y - (this.transform.parent.GetComponent<RectTransform>().rect.height / AUTO_SCROLL_AREA_MULTIPLIER);

            var lowerThreshold = this.transform.parent.GetComponent<RectTransform>().position.y + (this.transform.parent.GetComponent<RectTransform>().rect.height / AUTO_SCROLL_AREA_MULTIPLIER);

            bool isGoingDown = this.transform.GetComponent<RectTransform>().position.y < upperThreshold;
            if (isGoingDown)
            {

                // While the row sits below the lower zone, the normalized position falls by 5 per
                // second, scrolling toward the bottom; the next block scrolls up at the same rate.
                this.transform.parent.GetComponent<ScrollRect>().verticalNormalizedPosition -= Time.deltaTime * 5;
            }

            bool isGoingUp = this.transform.GetComponent<RectTransform>().position.y > lowerThreshold;
            if (isGoingUp)
            {
                this.transform.parent.GetComponent<ScrollRect>().verticalNormalizedPosition += Time.deltaTime * 5;
            }
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // An invalid drop skips both the reorder and onEndDrag, so the row returns to its original
        // slot.
        if (CheckIfMovementIsValid())
        {
            int newIndex = GetNewSiblingIndex();
            if (newIndex > placeHolder.transform.GetSiblingIndex())
            {
                // The placeholder still occupies an earlier index, so dropping past it shifts the
                // target down by one: a placeholder at 2 and a computed index of 5 give 4.
                newIndex--;
            }
            placeHolder.transform.SetSiblingIndex(newIndex);

            onEndDrag?.Invoke();
        }

        this.transform.SetParent(parentToReturnTo);

        // The row is appended as the last child and then takes the placeholder's index, which puts
        // it just before the placeholder that is destroyed next.
        this.transform.SetSiblingIndex(placeHolder.transform.GetSiblingIndex());
        GetComponent<CanvasGroup>().blocksRaycasts = true;

        Destroy(placeHolder);
    }

    private int GetNewSiblingIndex()
    {
        int newIndex = 0;

        // Returns the index of the first child lying below the dragged row, or the last child's
        // index if none does; with rows at y 300, 200 and 100 and the row at 150, the result is 2.
        // The placeholder is counted here, but the dragged row is not.
        for (int i = 0; i < parentToReturnTo.childCount; i++)
        {
            newIndex = i;
            if (this.transform.position.y > parentToReturnTo.GetChild(i).position.y)
            {
                break;
            }
        }

        return newIndex;
    }
}
