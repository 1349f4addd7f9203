using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
	#region Public Delegates Cell Views
	/// <summary>
	/// The delegate for the CellViewWillRecycle event of a Cell View
	/// </summary>
	public delegate void CellViewWillRecycleDelegate( EnhancedScrollerCellView cellView );

	/// <summary>
	/// The delegate for when a cell's visibility changes
	/// </summary>
	public delegate void CellViewVisibilityChangedDelegate( EnhancedScrollerCellView cellView );
	#endregion

	#region Public Delegates Enhanced Scroller

	/// <summary>
	/// The delegate for when the scroller has scrolled
	/// </summary>
	public delegate void ScrollerScrolledDelegate( EnhancedScroller scroller, Vector2 val, float scrollPosition );

	/// <summary>
	/// The delegate for when the scrolling state of the scroller changes
	/// </summary>
	public delegate void ScrollerScrollingChangedDelegate( EnhancedScroller scroller, bool scrolling );

	/// <summary>
	/// The delegate for when the scroller has snapped to a cell
	/// </summary>
	public delegate void ScrollerSnappedDelegate( EnhancedScroller scroller, int cellIndex, int dataIndex, EnhancedScrollerCellView cellView );

	/// <summary>
	/// The delegate for when the tweening state of the scroller changes
	/// </summary>
	public delegate void ScrollerTweeningChangedDelegate( EnhancedScroller scroller, bool tweening );

	#endregion
}
