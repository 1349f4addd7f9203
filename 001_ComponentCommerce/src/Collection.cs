using System;

namespace Component_Commerce
{
	/// <summary>
	/// An album of the producer. It is published once the server gave it a stage id.
	/// </summary>
	[Serializable]
	public class Collection
	{
		public int Id;
		public string Name;
		public string CollectionArtists;
		public string Language;
		public string Description;
		public string YearPublished;
		/// <summary>Cover: an http address or the image as base64 text.</summary>
		public string AlbumArt;
		public string Genre;
		public string Price;
		public string IdAlbumStage;
		public string Copyright;

		public CollectionState State
		{
			get { return string.IsNullOrEmpty(IdAlbumStage) ? CollectionState.Working : CollectionState.Published; }
		}

		public string GetVisibleCollectionArtists()
		{
			return string.IsNullOrEmpty(CollectionArtists) ? "N/A" : CollectionArtists;
		}

		/// <summary>Name/value pairs for the album requests; the id pair comes first.</summary>
		public string[] ToParameters()
		{
			return new string[]
			{
				"id", Id.ToString(),
				"albumName", Name,
				"artist", CollectionArtists,
				"language", Language,
				"description", Description,
				"year", YearPublished,
				"coverURI", AlbumArt,
				"genre", Genre,
				"price", Price,
				"copyright", Copyright
			};
		}
	}
}
