/*
 * Twelve-bar year view of monthly revenue, with year navigation and month selection. Initialize
 * clones a hidden prototype into one item per month. It must run before SetSource or SetYearMonth,
 * because both read the items. SetYearMonth clamps the year to the source graph's range, updates
 * the arrows and bars, and raises Changed with the year and month. A month click raises Changed
 * without changing the year.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Component_Commerce {
	public class SalesWidget : MonoBehaviour {
		[SerializeField]
		private Text currentYearLabel;
		[SerializeField]
		private SalesWidgetItem itemPrototype;
		[SerializeField]
		private Button previousYearButton;
		[SerializeField]
		private Button nextYearButton;

		private Int32 presentYear;
		private SalesWidgetItem[] items;
		private SalesGraph sales;
		private Int32 selectedMonth;
		private Int32 selectedYear;

		public event Action<Int32, Int32> Changed;

		#region Callbacks

		[UsedImplicitly]
		public void ButtonNextYear() {
			SetYearMonth(selectedYear + 1, selectedMonth);
		}

		[UsedImplicitly]
		public void ButtonPreviousYear() {
			SetYearMonth(selectedYear - 1, selectedMonth);
		}

		#endregion

		public void Initialize() {
			itemPrototype.gameObject.SetActive(false);

			items = new SalesWidgetItem[12];
			for(var i = 0; i < 12; i++) {
				var item = Object.Instantiate(itemPrototype, itemPrototype.transform.parent, false);
				item.Month = i + 1;
				item.Value = 0;
				item.IsInteractive = true;
				item.Clicked += OnMonthClicked;
				item.gameObject.SetActive(true);
				items[i] = item;
			}

			var time = DateTime.UtcNow;
			presentYear = time.Year;
		}

		public void SetSource(SalesGraph sales) {
			this.sales = sales;
			UpdateValues();
		}

		public void SetYearMonth(Int32 year, Int32 month) {
			// With no source the range collapses to the current year, so both arrows are turned
			// off. Asking for the next year while MaxYear is already selected clamps back to the
			// same year.
			var minYear = sales != null ? sales.MinYear : presentYear;
			var maxYear = sales != null ? sales.MaxYear : presentYear;
			selectedYear = Mathf.Clamp(year, minYear, maxYear);
			currentYearLabel.text = selectedYear.ToString();
			previousYearButton.interactable = selectedYear > minYear;
			nextYearButton.interactable = selectedYear < maxYear;
			SetSelectedMonth(month);
			UpdateValues();
			OnChanged();
		}

		private void OnChanged() {
			if(Changed != null) {
				Changed(selectedYear, selectedMonth);
			}
		}

		private void OnMonthClicked(Int32 month) {
			SetSelectedMonth(month);
			OnChanged();
		}

		private void SetSelectedMonth(Int32 month) {
			selectedMonth = month;
			for(var i = 0; i < 12; i++) {
				items[i].IsHighlighted = i + 1 == month;
			}
		}

		private void UpdateValues() {
			var temp = new Single[12];
			if(sales != null) {
				var salesYear = sales.GetYear(selectedYear);
				if(salesYear != null) {
					// Bars are scaled against the best month of the selected year, so revenues of
					// 50 and 200 give heights of 0.25 and 1. If no month has positive revenue,
					// every bar stays at 0, which also avoids dividing by zero or by a negative
					// maximum.
					var maxRevenue = Single.MinValue;
					for(var i = 0; i < 12; i++) {
						var salesMonth = salesYear.Months[i];
						if(salesMonth != null) {
							var revenue = (Single) salesMonth.Revenue;
							if(revenue > maxRevenue) {
								maxRevenue = revenue;
							}
						}
					}

					if(maxRevenue > 0) {
						for(var i = 0; i < 12; i++) {
							var salesMonth = salesYear.Months[i];
							if(salesMonth != null) {
								var revenue = (Single) salesMonth.Revenue;
								temp[i] = revenue / maxRevenue;
							}
						}
					}
				}
			}

			for(var i = 0; i < 12; i++) {
				items[i].Value = temp[i];
			}
		}
	}
}
