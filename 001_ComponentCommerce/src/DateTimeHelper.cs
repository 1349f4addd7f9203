using System;
using System.Globalization;

namespace Component_Commerce
{
	public static class DateTimeHelper
	{
		/// <summary>A span in its largest unit, e.g. "3d", "5h", "12m"; under a minute "now". The sign is ignored.</summary>
		public static string ToRelativeDateShorter(TimeSpan span)
		{
			span = span.Duration();
			if (span.TotalDays >= 365)
				return (int)(span.TotalDays / 365) + "y";
			if (span.TotalDays >= 30)
				return (int)(span.TotalDays / 30) + "mo";
			if (span.TotalDays >= 1)
				return (int)span.TotalDays + "d";
			if (span.TotalHours >= 1)
				return (int)span.TotalHours + "h";
			if (span.TotalMinutes >= 1)
				return (int)span.TotalMinutes + "m";
			return "now";
		}

		/// <summary>e.g. "05/03/2024".</summary>
		public static string ToSmallDate(DateTime dateTime)
		{
			return dateTime.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
		}

		/// <summary>Month 1..12, e.g. "March".</summary>
		public static string GetLongMonthName(int month)
		{
			return CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(month);
		}

		/// <summary>Month 1..12, e.g. "Mar".</summary>
		public static string GetShortMonthName(int month)
		{
			return CultureInfo.InvariantCulture.DateTimeFormat.GetAbbreviatedMonthName(month);
		}
	}
}
