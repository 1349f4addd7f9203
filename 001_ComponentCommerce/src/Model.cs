using System.Collections.Generic;
using UnityEngine;

namespace Component_Commerce
{
	/// <summary>What the session knows of the producer: the user, the sales and the payments.</summary>
	public class Model : ScriptableObject
	{
		public User User = new User();
		public List<Sales> Sales = new List<Sales>();
		public List<Payment> Payments = new List<Payment>();
	}
}
