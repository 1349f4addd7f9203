using System;

namespace Component_Commerce
{
	/// <summary>The producer logged in, as the server describes it.</summary>
	[Serializable]
	public class User
	{
		public string id;
		public string email;
		public string firstName;
		public int testUser;
		public string personalToken;
		public string background;
		public string externalLink;

		public bool AcceptedTerms;
		public bool IsTeacher;
		public bool IsTrusted;

		/// <summary>A trusted producer's contents are approved without review.</summary>
		public bool IsTrustedUser()
		{
			return IsTrusted;
		}
	}
}
