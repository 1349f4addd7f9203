/*
 * One month's record of demo and purchase counts and money, marked serializable.
 */
using System;

namespace Component_Commerce
{
	/// <summary>Sales of one month.</summary>
	[Serializable]
	public class Sales
	{
		public int year;
		public int month;
		public int demos;
		public int purchases;
		public double money;
	}
}
