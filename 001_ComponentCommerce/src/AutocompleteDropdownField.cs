/*
 * Drives an autocomplete dropdown for an input field. SetData turns each label into a row, reusing
 * pooled rows before cloning the template. Typing or selecting the field opens the window and
 * hides rows whose text does not start with the typed value. The window's height follows the
 * visible row count, rows get explicit up and down navigation, and arrow, Return and Tab keys are
 * read each frame. Every close reports the input's current text through OnEndSelection. Initialize
 * must run first, since it creates the lists and hooks the ray blocker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Component_Commerce
{
    public class AutocompleteDropdownField : MonoBehaviour, ISelectHandler
    {
        private int maxItemsVisible;
        public event Action<string> OnEndSelection;
        [SerializeField] private Button rayBlockerInstance;
        [SerializeField] private InputField inputField;
        [SerializeField] private GameObject dropdownWindow;
        [SerializeField] private RectTransform contentArea;
        [SerializeField] private ScrollRect itemsScroller;
        [SerializeField] private Transform itemTemplate;
        private Canvas canvasParent;

        private List<string> itemLabels;
        /// <summary>
        /// Rows currently bound to labels; a row counts as filtered in while its GameObject is
        /// active.
        /// </summary>
        private List<IAutocompleteItem> items;
        /// <summary>
        /// Rows released by Clear; InstantiateItems pops from here before cloning itemTemplate, so
        /// rows are reused rather than destroyed.
        /// </summary>
        private Stack<IAutocompleteItem> deletedItems;

        private Canvas CanvasParent
        {
            get
            {
                if (canvasParent == null)
                    canvasParent = GetComponentInParent<Canvas>();
                return canvasParent;
            }
        }

        /// <summary>
        /// Rebuilt on each access, in the same order as items, so loops that read it repeatedly
        /// filter the list each time.
        /// </summary>
        private List<IAutocompleteItem> FilteredItems =>
            items != null
                ? items.FindAll(item => item.GameObject.activeSelf)
                : new List<IAutocompleteItem>();

        public void SetText(string text)
        {
            inputField.text = text;
            CloseDropdownWindow();
        }

        public void Initialize()
        {
            deletedItems = new Stack<IAutocompleteItem>();
            itemLabels = new List<string>();
            items = new List<IAutocompleteItem>();
            dropdownWindow.SetActive(false);
            rayBlockerInstance.onClick.AddListener(CloseDropdownWindow);
        }

        public void SetMaxItemsVisible(int value)
        {
            maxItemsVisible = value;
            ComputeContentAreaSize();
        }

        public void SetData(List<string> data)
        {
            // itemLabels holds a copy of the caller's list, so Clear leaves the caller's list intact.
            itemLabels = new List<string>(data);
            InstantiateItems();
            UpdateNavigationForItems();
        }

        public void Clear()
        {
            // Rows are flagged deleted and pooled rather than destroyed; items is emptied so a
            // later SetData rebinds them in order.
            foreach (var item in items)
            {
                item.SetDeleted(true);
                deletedItems.Push(item);
            }

            itemLabels.Clear();
            items.Clear();
        }

        private void Update()
        {
            ProccessEvents();
        }

        private bool IsAutocompleteItem(Selectable item)
        {
            return item != null && item.GetComponent<IAutocompleteItem>() != null;
        }

        private void InstantiateItems()
        {
            var index = 0;
            foreach (var label in itemLabels)
            {
                // Example: after clearing 4 rows and loading 6 labels, 4 rows come from the pool
                // and 2 are cloned under contentArea.
                var itemGo = deletedItems.Count > 0
                    ? deletedItems.Pop().GameObject.transform
                    : Instantiate(itemTemplate, contentArea);
                // Popped rows keep their old sibling position, so each is moved to its label's
                // index to keep display order matching itemLabels.
                itemGo.SetSiblingIndex(index);
                var item = itemGo.GetComponentInChildren<IAutocompleteItem>();
                item.SetData(label);
                // Delegates are assigned, not added, so a reused row keeps no callback from its
                // earlier binding.
                item.OnItemSelected = OnItemSelected;
                item.OnItemClicked = OnItemClicked;
                item.OnItemSubmit = OnItemSubmit;
                items.Add(item);
                itemGo.gameObject.SetActive(true);
                index++;
            }
        }

        private float GetItemHeight()
        {
            // Each row is sized as if it shared the template's height.
            return ((RectTransform) itemTemplate).rect.height;
        }

        public void OnValueChange(string value)
        {
            // Any text change opens the window; the filtering itself happens only while the input
            // has focus.
            if (!dropdownWindow.activeSelf)
                dropdownWindow.SetActive(true);
            FilterItems(value);
        }

        private void FilterItems(string value)
        {
            // Changes made while the input is unfocused leave row visibility as it was.
            if (inputField.isFocused)
            {
                items.ForEach(item =>
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Case-insensitive prefix match: typing "ap" keeps "Apple" and "APRICOT"
                        // but hides "Grape"; an empty value shows every row.
                        var doesLabelMatch = item.GetText().ToLower().StartsWith(value.ToLower());
                        item.GameObject.SetActive(doesLabelMatch);
                    }
                    else
                    {
                        item.GameObject.SetActive(true);
                    }
                });
                // Navigation and height are redone because the set of active rows may have
                // changed.
                UpdateNavigationForItems();
                ComputeContentAreaSize();
            }
        }

        private void OnItemSelected(IAutocompleteItem item)
        {
            // Moving selection onto a row only previews its text; the window stays open.
            inputField.text = item.GetText();
        }

        private void OnItemClicked(IAutocompleteItem item)
        {
            inputField.text = item.GetText();
            CloseDropdownWindow();
        }

        /// <summary>
        /// Fills the text, returns focus to the input, then closes, which reports the text.
        /// </summary>
        private void OnItemSubmit(IAutocompleteItem item)
        {
            inputField.text = item.GetText();
            inputField.Select();
            CloseDropdownWindow();
        }

        public void OnSelect(BaseEventData eventData)
        {
            // Runs when this object is selected: re-applies the filter for the existing text
            // before opening and sizing the window.
            FilterItems(inputField.text);
            dropdownWindow.SetActive(true);
            ComputeContentAreaSize();

            // Recomputes the layout group's vertical input and queues a rebuild so rows lay out
            // for the new window size.
            contentArea.GetComponent<VerticalLayoutGroup>().CalculateLayoutInputVertical();
            LayoutRebuilder.MarkLayoutForRebuild(contentArea);
            if (!rayBlockerInstance.gameObject.activeSelf)
                ActivateRayBlocker();
        }

        private void ComputeContentAreaSize()
        {
            var contentTransform = dropdownWindow.transform as RectTransform;
            var contentSize = contentTransform.sizeDelta;
            // Example: with 30-unit rows and a limit of 6, ten visible rows give 180, two give 60,
            // and none still give 30, since at least one row's height is kept.
            var itemsAmount = Mathf.Min(FilteredItems.Count, maxItemsVisible);
            contentSize.y = GetItemHeight() * Mathf.Max(1, itemsAmount);
            contentTransform.sizeDelta = contentSize;
        }

        private void CloseDropdownWindow()
        {
            dropdownWindow.SetActive(false);
            // The blocker lives under the Canvas only while the window is open and is put back
            // under this object on close.
            if (rayBlockerInstance.gameObject.activeSelf)
            {
                rayBlockerInstance.gameObject.SetActive(false);
                rayBlockerInstance.transform.SetParent(transform);
            }

            // Runs on every close, including SetText, a blocker click and Tab, so listeners get
            // the text even when no row was picked.
            SelectItem(inputField.text);
        }

        private void ActivateRayBlocker()
        {
            // Moved under the parent Canvas while the window is open; clicking the blocker calls
            // CloseDropdownWindow.
            rayBlockerInstance.transform.SetParent(CanvasParent.transform);
            rayBlockerInstance.gameObject.SetActive(true);
        }

        private void UpdateNavigationForItems()
        {
            // Chains the visible rows in order: the first row's up target is the input field, each
            // row points to its visible neighbours, and the last has no down target. Hidden rows
            // are left out of the chain.
            for (var i = 0; i < FilteredItems.Count; i++)
            {
                var aux = i - 1 >= 0
                    ? FilteredItems[i - 1].GameObject.GetComponent<Button>()
                    : inputField as Selectable;
                var onUp = aux;
                var current = FilteredItems[i].Selectable;
                var onDown = i + 1 < FilteredItems.Count
                    ? FilteredItems[i + 1].GameObject.GetComponent<Button>()
                    : null;

                var navigation = current.navigation;
                navigation.mode = Navigation.Mode.Explicit;
                navigation.selectOnUp = onUp;
                navigation.selectOnDown = onDown;
                current.navigation = navigation;
            }
        }

        private void SelectItem(string itemText)
        {
            if (OnEndSelection != null)
                OnEndSelection(itemText);
        }

        public void GetSnapToPositionToBringChildIntoView(RectTransform child)
        {
            // Canvases are updated first so local positions reflect the current layout.
            Canvas.ForceUpdateCanvases();
            var viewportLocalPosition = (Vector2) itemsScroller.viewport.localPosition;
            var childLocalPosition = (Vector2) child.transform.localPosition;
            // Sets contentArea to the negated sum of the viewport and child local positions, with
            // a further 60 subtracted on y.
            var newSnapTo = new Vector2(
                0 - (viewportLocalPosition.x + childLocalPosition.x),
                0 - (viewportLocalPosition.y + childLocalPosition.y + 60)
            );
            contentArea.localPosition = newSnapTo;
        }

        private void ProccessEvents()
        {
            // Down arrow in the focused input opens the window and selects the first visible row.
            if (inputField.isFocused && Input.GetKeyUp(KeyCode.DownArrow))
            {
                if (!dropdownWindow.activeSelf)
                    dropdownWindow.SetActive(true);

                if (FilteredItems.Count > 0)
                    FilteredItems.First(p => p.GameObject.activeSelf).GameObject.GetComponent<Button>().Select();
            }
            else if (Input.GetKeyUp(KeyCode.DownArrow) && EventSystem.current.currentSelectedGameObject != null)
            {
                var current = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
                if (IsAutocompleteItem(current))
                {
                    var onDown = current.FindSelectableOnDown();
                    // The last visible row has no down target, so Down there leaves the selection
                    // where it is.
                    if (onDown != null && onDown.gameObject.activeSelf)
                    {
                        onDown.Select();
                        // The scroll position is computed from the row that was selected before
                        // the move.
                        GetSnapToPositionToBringChildIntoView((RectTransform) current.transform);
                    }
                }
            }
            else if (Input.GetKeyUp(KeyCode.UpArrow) && EventSystem.current.currentSelectedGameObject != null)
            {
                var current = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
                if (IsAutocompleteItem(current))
                {
                    var onUp = current.FindSelectableOnUp();
                    if (onUp != null)
                    {
                        onUp.Select();
                        GetSnapToPositionToBringChildIntoView((RectTransform) current.transform);
                    }
                }
            }
            else if (Input.GetKeyUp(KeyCode.Return) && EventSystem.current.currentSelectedGameObject != null)
            {
                var current = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();

                // Return acts only while a row holds the selection.
                if (IsAutocompleteItem(current))
                    OnItemSubmit(current.GetComponent<IAutocompleteItem>());
            }
            else if (Input.GetKeyUp(KeyCode.Tab) &&
                     EventSystem.current.currentSelectedGameObject != null && 
                     EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>() != inputField)
            {
                // Tab closes the window once selection has left the input, which also reports the
                // text.
                CloseDropdownWindow();
            }
        }
    }
}
