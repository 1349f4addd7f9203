/*
 * Three-column table adapter for one SalesMonth row, shared through one static instance: demos,
 * purchases and revenue in dollars. Rows are non-interactive and every column is 150 wide. Any
 * column index above 1 is treated as revenue rather than rejected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Object = System.Object;

namespace Component_Commerce {
	public class SalesMonthTable : TableViewAdapter {
		public static readonly SalesMonthTable Instance = new SalesMonthTable();

		private SalesMonthTable() : base(3) { }

		public override Int32 GetColumnCount() {
			return 3;
		}

		public override String GetHeaderLabelForColumn(Int32 column) {
			switch(column) {
				case 0: return "demos";
				case 1: return "purchases";
				default: return "revenue";
			}
		}

		public override String GetItemLabelForColumn(Object value, Int32 column) {
			switch(column) {
				case 0: return ((SalesGraph.SalesMonth) value).Demos.ToString();
				case 1: return ((SalesGraph.SalesMonth) value).Purchases.ToString();
				default: return CurrencyHelper.ToDollars(((SalesGraph.SalesMonth) value).Revenue);
			}
		}

		public override Boolean GetShouldItemBeInteractive(Object value) {
			return false;
		}

		public override Single GetSizeForColumn(Int32 column) {
			switch(column) {
				case 0: return 150;
				case 1: return 150;
				default: return 150;
			}
		}

		/// <summary>
		/// Sorting is always descending with no inverted order. It ignores changedSorting and only
		/// records the column.
		/// </summary>
		public override IEnumerable<Object> GetSortedSourceForColumn(IEnumerable<Object> input, Int32 column, Boolean changedSorting) {
			currentSortedColumn = column;
			switch(column) {
				case 0: return input.OrderByDescending(value => ((SalesGraph.SalesMonth) value).Demos);
				case 1: return input.OrderByDescending(value => ((SalesGraph.SalesMonth) value).Purchases);
				default: return input.OrderByDescending(value => ((SalesGraph.SalesMonth) value).Revenue);
			}
		}
	}
}
