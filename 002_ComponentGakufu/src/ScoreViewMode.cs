namespace Component_Gakufu
{
	/// <summary>
	/// The numeric values are fixed explicitly, so stored values keep their meaning.
	/// </summary>
	public enum ScoreViewMode
	{
	    Normal = 0,
		Western = 1,
		Indian = 2,

		// Other names callers use for the same modes: plain notes (NoteView, 004's page view, 009's
		// "no note names"), letter names in the heads (009's Western setting) and sargam names
		// (009's Indian setting).
		None = Normal,
		Notes = Normal,
		Grid = Normal,
		WesternChordNames = Western,
		JapaneseChordNames = Indian
	}
}
