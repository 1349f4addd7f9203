namespace Component_Gakufu
{
	/// <summary>
	/// Container for a measure element, and the part it occurs in.
	/// </summary>
	public class MeasureElementData
	{
		/// <summary>
		/// any kind of element
		/// </summary>
		public object Object;

		/// <summary>
		/// the index of the part the element occurs in
		/// </summary>
		public int Part;
		
		/// <summary>
		/// the tick within the measure this element occurs
		/// </summary>
		public int Tick;
	}
}
