/*
 * Two-column table adapter for payments, date then amount, shared through one static instance. It
 * casts every row object to Payment, marks all rows as non-interactive, gives each column a fixed
 * size of 150 and sorts newest or largest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Object = System.Object;

namespace Component_Commerce {
	public class PaymentsTable : TableViewAdapter {
		public static readonly PaymentsTable Instance = new PaymentsTable();

		private PaymentsTable() : base(2) { }

		public override Int32 GetColumnCount() {
			return 2;
		}

		public override String GetHeaderLabelForColumn(Int32 column) {
			return column == 0 ? "date" : "amount";
		}

		public override String GetItemLabelForColumn(object value, Int32 column) {
			return column == 0 ? DateTimeHelper.ToSmallDate(((Payment) value).dateTime) : CurrencyHelper.ToDollars(((Payment) value).money);
		}

		public override Boolean GetShouldItemBeInteractive(object value) {
			return false;
		}

		public override Single GetSizeForColumn(Int32 column) {
			return 150;
		}

		/// <summary>
		/// Sorting is always descending, with no inverted order, and changedSorting is ignored. Any
		/// column other than 0 sorts by amount.
		/// </summary>
		public override IEnumerable<Object> GetSortedSourceForColumn(IEnumerable<Object> input, Int32 column, Boolean changedSorting) {
			currentSortedColumn = column;
			return column == 0 ? input.OrderByDescending(value => ((Payment) value).dateTime) : input.OrderByDescending(value => ((Payment) value).money);
		}
	}
}
