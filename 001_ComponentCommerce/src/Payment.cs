using System;
using System.Globalization;
using UnityEngine;

namespace Component_Commerce
{
	/// <summary>One payment made to the producer.</summary>
	[Serializable]
	public class Payment : ISerializationCallbackReceiver
	{
		public double money;
		[NonSerialized] public DateTime dateTime;
		/// <summary>dateTime as the server writes it ("yyyy-MM-dd HH:mm:ss"): JsonUtility holds no DateTime.</summary>
		[SerializeField] private string date;

		public void OnBeforeSerialize()
		{
			date = dateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		public void OnAfterDeserialize()
		{
			DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime);
		}
	}
}
