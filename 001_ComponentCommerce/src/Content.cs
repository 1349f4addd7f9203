using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Component_Commerce
{
	/// <summary>
	/// One song or lesson of the producer, as the server describes it. Hosts may derive from it
	/// (Commerce.OnRequestNewContentClass) to carry more [TableField] metadata.
	/// </summary>
	[Serializable]
	public class Content
	{
		public int Id;
		public string Name;
		public ContentState State;
		public bool IsLesson;

		/// <summary>Path of the package file on the server, relative to its base address.</summary>
		public string FileURL;

		/// <summary>Server time of the answer that brought this content.</summary>
		public string ServerDate;
		/// <summary>Last change on the server.</summary>
		public string ChangeDate;
		/// <summary>Empty when the content does not expire.</summary>
		public string ExpirationDate;

		[TableField]
		public string artist;
		public bool visible;
		public int songStage_id;

		public int NumberBorrows;
		public int NumberPurchases;
		public int playedTimes;
		public int uniqueUsersPlay;

		/// <summary>Time from the last change to the server time of the answer.</summary>
		public TimeSpan ElapsedTimeSinceAdded
		{
			get { return ParseDate(ServerDate) - ParseDate(ChangeDate); }
		}

		/// <summary>
		/// Time left until expiration; an empty expiration reads as the earliest date, which gives
		/// a span far in the past (shown as "endless").
		/// </summary>
		public TimeSpan TimeForExpiration
		{
			get { return ParseDate(ExpirationDate) - ParseDate(ServerDate); }
		}

		/// <summary>The [TableField] fields by name, as the editor's Create reads them.</summary>
		public Dictionary<string, object> ContentTableData
		{
			get
			{
				var data = new Dictionary<string, object>();
				foreach (var member in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
				{
					if (member.IsDefined(typeof(TableFieldAttribute), true))
					{
						data[member.Name] = member.GetValue(this);
					}
				}

				return data;
			}
		}

		private static DateTime ParseDate(string date)
		{
			DateTime result;
			return DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ? result : DateTime.MinValue;
		}
	}
}
