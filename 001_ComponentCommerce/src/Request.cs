using System;

namespace Component_Commerce
{
	/// <summary>A song that buyers asked for and that a producer may take.</summary>
	public class Request
	{
		public int Id;
		public string ContentName;
		public string MusicDirector;
		public int RequestsCounter;
		public DateTime RequestDate;
	}
}
