using System;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Component_Commerce
{
	public static class EmailHelper
	{
		private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

		/// <summary>One "@", something before it, and a dotted domain after it, with no spaces.</summary>
		public static bool IsValidEmail(string email)
		{
			return !string.IsNullOrEmpty(email) && EmailPattern.IsMatch(email.Trim());
		}

		/// <summary>Opens the user's mail program on a new message.</summary>
		public static void SendEmail(string to, string subject, string body)
		{
			Application.OpenURL("mailto:" + to + "?subject=" + Uri.EscapeDataString(subject ?? string.Empty) +
				"&body=" + Uri.EscapeDataString(body ?? string.Empty));
		}
	}
}
