/*
 * Home tab for sales stats: a year bar widget, a one-row table for the chosen month and a payments
 * table, sharing one scroll list. Initialize wires the tables and the widget and must run before
 * OnWillShow. OnWillShow shows the cached session sales at once, then requests fresh stats and
 * rebuilds everything from the session when the call returns, whether or not it succeeded.
 * Choosing a year or month in the widget updates the month header and the month row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

namespace Component_Commerce {
	public class StatsTab : HomeController.HomeTab<StatsTab.TabSubPanelState> {
		private readonly SalesGraph salesGraph = new SalesGraph();

		public override string TabId => "Stats";

		#region Inner Types

		public enum TabSubPanelState {
			DEFAULT
		}

		#endregion

		#region Variables

		[SerializeField]
		private Text monthLabel;
		[SerializeField]
		private TableDataGroup monthTable;
		[SerializeField]
		private TableDataGroup paymentsTable;
		[SerializeField]
		private SalesWidget salesWidget;
		[SerializeField]
		private ScrollRect scroller;

		private Int32 presentMonth;
		private Int32 presentYear;

		#endregion

		#region Lifecycle

		public override void Initialize() {
			base.Initialize();

			var time = DateTime.UtcNow;
			presentYear = time.Year;
			presentMonth = time.Month;

			monthTable.Initialize();
			// Any change in either table scrolls back to the top.
			monthTable.Changed += delegate { scroller.verticalNormalizedPosition = 1; };

			paymentsTable.Initialize();
			paymentsTable.Changed += delegate { scroller.verticalNormalizedPosition = 1; };
			// Both tables show in the tab's scroll list, the month's row above the payments.
			var tableScroll = GetComponent<StudioScrollController>();
			monthTable.RequestUpdateScroll = paymentsTable.RequestUpdateScroll = delegate {
				tableScroll.Load(monthTable.GetViewElementsList().Concat(paymentsTable.GetViewElementsList()).ToList());
			};

			salesWidget.Initialize();
			salesWidget.Changed += OnSalesWidgetChanged;
		}

		public override void OnWillShow() {
			base.OnWillShow();

			SetSource(Commerce.Instance.Session.Sales);
			Commerce.Instance.Waiting = true;
			Commerce.Instance.Session.TryUpdateStats(Commerce.Instance.Session.User.email, success => {
				Commerce.Instance.Waiting = false;
				SetSource(Commerce.Instance.Session.Sales);
			});
		}

		#endregion

		private void OnSalesWidgetChanged(Int32 year, Int32 month) {
			UpdateMonthHeader(year, month);
			UpdateMonthTable(year, month);
		}

		private void SetSource(IEnumerable<Sales> sales) {
			salesGraph.CalculateFromSales(sales);
			salesWidget.SetSource(salesGraph);

			// Shows a zero row until SetYearMonth below raises Changed and puts in the chosen
			// month's row.
			monthTable.SetSource(new Object[] {SalesGraph.SalesMonth.Empty});
			// Payments are shown only when there is sales data. With null sales the payments table
			// gets a null source.
			paymentsTable.SetSource(sales != null ? Commerce.Instance.Session.Payments.Cast<Object>() : null);

			// Each refresh jumps back to the current month and drops any earlier selection.
			salesWidget.SetYearMonth(presentYear, presentMonth);

			scroller.verticalNormalizedPosition = 1;
		}

		private void UpdateMonthHeader(Int32 year, Int32 month) {
			if(year == presentYear && month == presentMonth) {
				monthLabel.text = "this month";
				return;
			}
			monthLabel.text = DateTimeHelper.GetLongMonthName(month).ToLowerInvariant() + " " + year;
		}

		private void UpdateMonthTable(Int32 year, Int32 month) {
			monthTable.SetSource(new Object[] { salesGraph.GetMonth(year, month) });
		}
	}
}
