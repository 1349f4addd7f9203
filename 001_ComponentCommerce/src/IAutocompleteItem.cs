/*
 * Contract for one autocomplete list entry: it exposes its Unity object and selectable, takes
 * data, can be flagged deleted, reports its text, and raises callbacks when selected, clicked or
 * submitted.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce
{
	public interface IAutocompleteItem
	{
		GameObject GameObject { get; }
		Selectable Selectable { get; }
		bool IsDeleted { get; }
		void SetData(object data);
		void SetDeleted(bool isDeleted);
		string GetText();
		Action<IAutocompleteItem> OnItemSelected { get; set; }
		Action<IAutocompleteItem> OnItemClicked { get; set; }
		Action<IAutocompleteItem> OnItemSubmit { get; set; }
	}
}
