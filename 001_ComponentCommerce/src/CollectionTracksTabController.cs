/*
 * Edit tab controller that switches between the add-tracks and pick-songs sub-panels.
 * ChangeToStartPanel returns to the base's startSubPanel, and ChangePanel selects either state
 * directly.
 */
namespace Component_Commerce
{

    public class CollectionTracksTabController : HomeController.HomeTab<CollectionTracksTabController.TabSubPanelCollectionTracksState>
    {

        public override string              TabId => "Edit";

        public enum TabSubPanelCollectionTracksState
        {
            ADD_TRACKS_PANEL,
            PICK_SONGS_PANEL
        }

        //----------------------------------------------------------------------------
        public void ChangeToStartPanel()
        {
            ChangeSubPanel(startSubPanel);
        }
        
        //----------------------------------------------------------------------------
        public void ChangePanel(TabSubPanelCollectionTracksState subpanel)
        {
            ChangeSubPanel(subpanel);
        }

    }

}
