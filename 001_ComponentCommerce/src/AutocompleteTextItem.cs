using Component_Commerce;
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Autocomplete item.
/// </summary>
public class AutocompleteTextItem : MonoBehaviour, IAutocompleteItem, IPointerClickHandler, ISelectHandler, ISubmitHandler {
    /// <summary>
    /// The label.
    /// </summary>
    [SerializeField]
    Text itemTextLabel;
    /// <summary>
    /// The on item selected callback.
    /// </summary>
    public Action<IAutocompleteItem> OnActionItemSelected;
    /// <summary>
    /// The on item clicked callback.
    /// </summary>
    public Action<IAutocompleteItem> OnActionItemClicked;
    /// <summary>
    /// The on item submit callback.
    /// </summary>
    public Action<IAutocompleteItem> OnActionItemSubmit;

    /// <summary>
    /// Setting this true hides the object, but setting it false does not reactivate it; activation
    /// is left to the caller.
    /// </summary>
    bool isDeleted = false;
    public bool IsDeleted
    {
        get { return this.isDeleted; }
    }

    public GameObject GameObject
    {
        get { return gameObject;  }
    }

    public Action<IAutocompleteItem> OnItemSelected { 
        get
        {
            return OnActionItemSelected;
        }
        set
        {
            OnActionItemSelected = value;
        }
    }
    public Action<IAutocompleteItem> OnItemClicked {
        get
        {
            return OnActionItemClicked;
        }
        set
        {
            OnActionItemClicked = value;
        }
    }
    public Action<IAutocompleteItem> OnItemSubmit {
        get
        {
            return OnActionItemSubmit;
        }
        set
        {
            OnActionItemSubmit = value;
        }
    }

    /// <summary>
    /// Expects a Button on the same object.
    /// </summary>
    public Selectable Selectable
    {
        get { return GetComponent<Button>(); }
    }

    /// <summary>
    /// Gets item text.
    /// </summary>
    /// <returns>The item text.</returns>
    public string GetText() {
        return itemTextLabel.text;
    }
    
    /// <summary>
    /// Determines if is selected.
    /// </summary>
    /// <returns><c>true</c> if is selected; otherwise, <c>false</c>.</returns>
    public bool IsSelected() {
        // Always reports not selected.
        return false;

    }

    /// <summary>
    /// Sets the data.
    /// </summary>
    /// <param name="data">Data.</param>
    public void SetData(object data) {
        // A non-string throws InvalidCastException. Null keeps the previous label text but still
        // clears the deleted flag.
        string stringData = (string)data;
        if (stringData != null) {
            itemTextLabel.text = stringData;
        }

        SetDeleted(false);
    }

    public void SetDeleted(bool isDeleted)
    {
        this.isDeleted = isDeleted;
        if (isDeleted)
            gameObject.SetActive(false);
    }
    #region Handlers

    /// <summary>
    /// Raises the pointer click event.
    /// </summary>
    /// <param name="eventData">Event data.</param>
    [UsedImplicitly]
    public void OnPointerClick(PointerEventData eventData) {
        // Callbacks are optional and skipped when unassigned. Click, select and submit each have
        // their own callback, so mouse and keyboard can be wired differently.
        OnActionItemClicked?.Invoke(this);
    }

    /// <summary>
    /// Raises the select event.
    /// </summary>
    /// <param name="eventData">Event data.</param>
    [UsedImplicitly]
    public void OnSelect(BaseEventData eventData) {
        OnActionItemSelected?.Invoke(this);
    }

    /// <summary>
    /// Raises the submit event.
    /// </summary>
    /// <param name="eventData">Event data.</param>
    [UsedImplicitly]
    public void OnSubmit(BaseEventData eventData) {
        OnActionItemSubmit?.Invoke(this);
    }

    #endregion
}
