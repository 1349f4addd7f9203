/*
 * Declares the Contents home tab and the three sub-panel states it switches between.
 */
namespace Component_Commerce
{
    public class ContentsTab : HomeController.HomeTab<ContentsTab.TabSubPanelState>
    {
        public enum TabSubPanelState
        {
            SELECTION_PANEL,
            REQUESTING_PANEL,
            SIMILAR_CONTENT_PANEL
        }

        public override string              TabId => "Contents";
    }
}
