using System;
using UnityEngine;

namespace Component_Commerce
{
	/// <summary>The producers' terms, page by page.</summary>
	public class Terms : ScriptableObject
	{
		[Serializable]
		public class Page
		{
			public string Content;
		}

		public Page[] Pages = new Page[0];

		/// <summary>Placeholder terms for when none came from the server.</summary>
		public void Mock()
		{
			Pages = new[]
			{
				new Page { Content = "Terms and conditions\n\nBy using the studio you agree to these terms." },
				new Page { Content = "Content\n\nYou keep the rights to what you upload and let the studio sell it." },
				new Page { Content = "Payments\n\nSales are paid monthly to the account you give in your profile." }
			};
		}
	}
}
