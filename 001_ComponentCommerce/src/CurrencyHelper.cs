/*
 * Formats numbers as dollar strings rounded to two decimals, e.g. 3.456 becomes "$3.46" and -2.5
 * becomes "$-2.50".
 */
using UnityEngine;

namespace Component_Commerce
{
    public static class CurrencyHelper {

		public static string ToDollars(this decimal value) {
			return string.Format("${0}", value.ToString("0.00"));
		}

		public static string ToDollars(this double value) {
			return string.Format("${0}", value.ToString("0.00"));
		}

		public static string ToDollars(this float value)
		{
			return string.Format("${0}", value.ToString("0.00"));
		}
    }
}
