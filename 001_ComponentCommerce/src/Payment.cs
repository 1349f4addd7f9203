using System;

namespace Component_Commerce
{
	/// <summary>One payment made to the producer.</summary>
	[Serializable]
	public class Payment
	{
		public double money;
		public DateTime dateTime;
	}
}
