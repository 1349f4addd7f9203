using System.Collections;
using System.Collections.Generic;

namespace Component_Gakufu
{
	/// <summary>
	/// A dictionary that maps each key to a list of values, where the list is created on first add.
	/// </summary>
	public class MultiDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, List<TValue>>>
	{
		/// <summary>
		/// Adds the specified key.
		/// </summary>
		public void Add(TKey key, TValue value)
		{
			List<TValue> list;
			if (!dictionary.TryGetValue(key, out list))
			{
				list = new List<TValue>();
				// Values keep their order of addition within each key.
				dictionary.Add(key, list);
			}

			list.Add(value);
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection of lists.
		/// </summary>
		public IEnumerator<KeyValuePair<TKey, List<TValue>>> GetEnumerator()
		{
			return dictionary.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private readonly Dictionary<TKey, List<TValue>> dictionary = new Dictionary<TKey, List<TValue>>();
	}
}
