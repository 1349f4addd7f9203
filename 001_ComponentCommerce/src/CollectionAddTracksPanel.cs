/*
 * Declares an empty home-tab sub-panel typed on the collection tracks tab state.
 */
using UnityEngine;

namespace Component_Commerce
{
	public class CollectionAddTracksPanel : HomeTabSubPanel<CollectionTracksTabController.TabSubPanelCollectionTracksState>
	{
	}
}
