namespace Component_Gakufu
{
	using System;
	using System.Collections.Generic;

	public class RangeList<TV, TI> where TI : IComparable
	{
		public List<RangeValue> Elements
		{
			get { return elements; }
		}

		public void Add(TV value, TI startIndex)
		{
			var range = new RangeValue
			{
				Value = value,
				Start = startIndex
			};

			elements.Add(range);

			// The list is re-sorted after every add, and the sort is not stable, so starts that
			// are equal may reorder.
			elements.Sort(delegate(RangeValue a, RangeValue b) { return a.Start.CompareTo(b.Start); });
		}

		/// <summary>
		/// Gets the first value, or the default value of the type.
		/// </summary>
		/// <returns></returns>
		public TV First()
		{
			if (elements.Count == 0)
				return default(TV);

			return elements[0].Value;
		}

		/// <summary>
		/// This returns the value of the last range whose Start is at or below the index, which is
		/// the range that contains it.
		/// </summary>
		public TV Get(TI index)
		{
			// Get the first value that has a higher index.
			for (var i = elements.Count - 1; i >= 0; i--)
			{
				if (index.CompareTo(elements[i].Start) >= 0)
					return elements[i].Value;
			}

			// An index before the first Start, or an empty list, gives default(TV).
			return default(TV);
		}

		/// <summary>
		/// Gets the last value, or the default value of the type.
		/// </summary>
		public TV Last()
		{
			if (elements.Count == 0)
				return default(TV);

			return elements[elements.Count - 1].Value;
		}

		#region Fields

		private readonly List<RangeValue> elements = new List<RangeValue>();

		#endregion Fields

		public class RangeValue
		{
			public TI Start;
			public TV Value;
		}
	}
}
