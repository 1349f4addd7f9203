using System;
using System.Collections.Generic;

namespace Component_Gakufu
{
	/// <summary>
	/// Helper extension to help deal with adding something to a sorted list.
	/// </summary>
	public static class ListHelper
	{
		/// <summary>
		/// Gets the insertion index for a sorted list. Prevents us from sorting the entire list again.
		/// </summary>
		/// <returns></returns>
		/// <remarks>Gives priority to inserting the value at the end of the list.</remarks>
		public static int IndexForSortedInsert<T1, T2>(this IList<T1> list, T2 value, out bool alreadyExists) where T1 : IComparable<T2>
		{
			// This is a linear scan and assumes the list is sorted in ascending order.
			var count = list.Count;
			for (var i = 0; i < count; i++)
			{
				var item = list[i];
				var result = item.CompareTo(value);
				if (result < 0)
					continue;

				// The result is the first index whose item is not less than the value, and a match
				// reports alreadyExists.
				alreadyExists = (result == 0);
				return i;
			}

			alreadyExists = false;
			// If every item is smaller, or the list is empty, the insert goes at the end.
			return count;
		}
	}
}
