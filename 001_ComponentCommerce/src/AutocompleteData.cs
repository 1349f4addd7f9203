/*
 * Wraps the AutocompleteDropdownField found among this object's children. The first SetData call
 * links and initializes it, each SetData replaces its rows, and each selection it reports is
 * passed on through OnEndSelection. SetValue relies on that link, so SetData must be called before
 * it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Component_Commerce
{

    public class AutocompleteData : MonoBehaviour
    {
        [SerializeField] private int maxItemsVisible = 6;

        public event Action<string> OnEndSelection;
        private AutocompleteDropdownField autocompleteField;
        [SerializeField] private List<string> listValues;

        /// <summary>
        /// Runs only from SetData while the field is unlinked, because it subscribes OnItemSelected
        /// to the field's event and a second run would add that handler again.
        /// </summary>
        private void Initialize()
        {
            autocompleteField = GetComponentInChildren<AutocompleteDropdownField>();
            autocompleteField.Initialize();
            autocompleteField.SetMaxItemsVisible(maxItemsVisible);
            autocompleteField.OnEndSelection += OnItemSelected;
        }

   

        void OnValidate()
        {
            // Keeps at least one row; the field's window height is the item height times this
            // count.
            if (maxItemsVisible < 1)
                maxItemsVisible = 1;
            if (autocompleteField != null)
                autocompleteField.SetMaxItemsVisible(maxItemsVisible);
        }


        public bool HasItem(string item)
        {
            // Exact, case-sensitive match, unlike the dropdown's case-insensitive prefix filter.
            return listValues.Exists(p => p == item);
        }
        public void SetData(List<string> data)
        {
            if (autocompleteField == null)
                Initialize();
            
            listValues = data;
            // Pools the rows of the previous data before the new list is loaded into the field.
            ClearData();
            autocompleteField.SetData(data);
            autocompleteField.SetMaxItemsVisible(maxItemsVisible);
        }

        public void ClearData()
        {
            if (autocompleteField != null)
                autocompleteField.Clear();
        }

        public void RemoveAllListeners()
        {
            OnEndSelection = null;
        }
        public void SetValue(string value)
        {
            autocompleteField.SetText(value);
        }
        private void OnItemSelected(string value)
        {
            if (OnEndSelection != null)
                OnEndSelection(value);
        }
    }

}
