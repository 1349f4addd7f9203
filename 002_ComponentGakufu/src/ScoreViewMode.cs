namespace Component_Gakufu
{
	/// <summary>
	/// The numeric values are fixed explicitly, so stored values keep their meaning.
	/// </summary>
	public enum ScoreViewMode
	{
	    Normal = 0,
		Western = 1,
		Indian = 2
	}
}
