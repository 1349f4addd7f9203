namespace Component_Commerce
{
	/// <summary>Filter of a notifications request: which read state, between which dates (empty = no bound).</summary>
	public class NotificationParameters
	{
		public NotificationState NotificationState { get; set; }

		/// <summary>"-1" all, "0" unread, "1" read.</summary>
		public string ReadFlag
		{
			get { return ((int)NotificationState).ToString(); }
		}

		public string StartDate { get; set; } = string.Empty;

		public string EndDate { get; set; } = string.Empty;
	}
}
