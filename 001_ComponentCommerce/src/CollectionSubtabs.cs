/*
 * Declares an "Edit" home tab with metadata and tracks sub-panel states and no behaviour of its
 * own.
 */
using UnityEngine;

namespace Component_Commerce
{
    public class CollectionSubtabs : HomeController.HomeTab<CollectionSubtabs.TabSubPanelCollectionState>
    {
        public override string TabId { get { return "Edit"; } }

        public enum TabSubPanelCollectionState
        {
            METADATA_PANEL,
            TRACKS_PANEL,
        }
    }
}
