using System;
using System.Globalization;

namespace Component_Commerce
{
	/// <summary>One notification row; dates are the server's texts.</summary>
	public class NotificationData : ScrollObjectData
	{
		public string Id;
		public string Message;
		public bool Unread;
		public string DateAdded;
		public string DateDelivery;
		/// <summary>Server time of the answer that brought this notification.</summary>
		public string CurrentServerTime;

		public TimeSpan ElapsedTimeSinceAdded
		{
			get { return ParseDate(CurrentServerTime) - ParseDate(DateAdded); }
		}

		private static DateTime ParseDate(string date)
		{
			DateTime result;
			return DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ? result : DateTime.MinValue;
		}
	}
}
