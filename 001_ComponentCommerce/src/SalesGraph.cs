/*
 * Aggregates monthly sales counts into years and months for the stats view. SalesGraph keeps a
 * dictionary of SalesYear objects keyed by year; each SalesYear holds twelve month slots that are
 * created on first Add. It also keeps running totals and the lowest and highest year seen.
 * CalculateFromSales rebuilds the years from a Sales list, and GetMonth returns the shared
 * SalesMonth.Empty for a missing year or month.
 */
using System;
using System.Collections.Generic;

namespace Component_Commerce {
	public class SalesGraph {
		public class SalesMonth {
			/// <summary>
			/// Shared zero row. Callers must not add to it, because every missing month returns
			/// this same object.
			/// </summary>
			public static readonly SalesMonth Empty = new SalesMonth {
				Demos = 0,
				Purchases = 0,
				Revenue = 0
			};

			public Int32 Demos;
			public Int32 Purchases;
			public Double Revenue;
		}

		public class SalesYear {
			private readonly SalesMonth[] months = new SalesMonth[12];

			private Int32 totalDemos;
			private Int32 totalPurchases;
			private Double totalRevenue;

			public SalesMonth[] Months => months;

			public void Add(Int32 month, Int32 demos, Int32 purchases, Double revenue) {
				// Month is 1-based, so months 1 to 12 map to slots 0 to 11. Any other value throws
				// IndexOutOfRangeException.
				var index = month - 1;
				if(months[index] == null) {
					months[index] = new SalesMonth();
				}
				months[index].Demos += demos;
				months[index].Purchases += purchases;
				months[index].Revenue += revenue;

				totalDemos += demos;
				totalPurchases += purchases;
				totalRevenue += revenue;
			}

			public SalesMonth Get(Int32 month) {
				return months[month - 1] ?? SalesMonth.Empty;
			}
		}

		private readonly Dictionary<Int32, SalesYear> years = new Dictionary<Int32, SalesYear>();

		private Int32 maxYear = 2016;
		private Int32 minYear = 2016;
		private Int32 totalDemos;
		private Int32 totalPurchases;
		private Double totalRevenue;

		public Int32 MaxYear => maxYear;
		public Int32 MinYear => minYear;
		public Int32 TotalDemos => totalDemos;
		public Int32 TotalPurchases => totalPurchases;
		public Double TotalRevenue => totalRevenue;

		public void Add(SalesGraph other) {
			// Walks all twelve months of each year, so months missing in other add zeros. The year
			// range still widens to include every year in other.
			foreach(var pair in other.years) {
				var year = pair.Key;
				var salesYear = pair.Value;
				for(var i = 1; i <= 12; i++) {
					var salesMonth = salesYear.Get(i);
					Add(year, i, salesMonth.Demos, salesMonth.Purchases, salesMonth.Revenue);
				}
			}
		}

		public void Add(Int32 year, Int32 month, Int32 demos, Int32 purchases, Double revenue) {
			SalesYear salesYear;
			if(!years.TryGetValue(year, out salesYear)) {
				salesYear = new SalesYear();
				years[year] = salesYear;
			}
			salesYear.Add(month, demos, purchases, revenue);

			totalDemos += demos;
			totalPurchases += purchases;
			totalRevenue += revenue;

			if(year < minYear) {
				minYear = year;
			}
			if(year > maxYear) {
				maxYear = year;
			}
		}

		public void CalculateFromSales(IEnumerable<Sales> sales) {
			// Clear sets the year range to the current UTC year before adding. The range therefore
			// always includes the present year, even when sales are older or empty.
			Clear();
			if(sales == null) {
				return;
			}

			foreach(var saleMonth in sales) {
				Add(saleMonth.year, saleMonth.month, saleMonth.demos, saleMonth.purchases, saleMonth.money);
			}
		}

		public void Clear() {
			maxYear = minYear = DateTime.UtcNow.Year;
			years.Clear();
		}

		public SalesMonth GetMonth(Int32 year, Int32 month) {
			var salesYear = GetYear(year);
			return salesYear != null ? salesYear.Get(month) : SalesMonth.Empty;
		}

		public SalesYear GetYear(Int32 year) {
			SalesYear salesYear;
			return years.TryGetValue(year, out salesYear) ? salesYear : null;
		}
	}
}
