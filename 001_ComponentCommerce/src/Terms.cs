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
	}
}
