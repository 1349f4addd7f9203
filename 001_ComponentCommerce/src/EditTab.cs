/*
 * Provides the edit tab, which holds a content-editing sub-panel and a collection-editing
 * sub-panel. It reports unsaved changes if either sub-panel has any. On commit it saves the
 * visible sub-panel first and then the other one if needed. When hidden, it unloads the editor and
 * clears the current collection.
 */
using System;

namespace Component_Commerce
{
    public class EditTab : HomeController.HomeTab<EditTab.TabSubPanelState>
    {        
        #region Parameters

        public enum TabSubPanelState
        {
            CONTENT_EDITION_PANEL,
            COLLECTION_EDITION_PANEL
        }

        public override string TabId { get { return "Edit"; } }
        #endregion

        #region Public Methods
        public void SetState(TabSubPanelState state)
        {
            currentSubPanel = state;
        }
        #endregion

        #region Override HomeTab Methods
        public override bool HasChangesToCommit()
        {
            // Both sub-panels must be registered and must be EditTabSubPage instances, or the
            // lookup or the cast throws.
            return ((EditTabSubPage)dictionaryOfSubPanel[TabSubPanelState.CONTENT_EDITION_PANEL]).HasEditionToSave() || ((EditTabSubPage)dictionaryOfSubPanel[TabSubPanelState.COLLECTION_EDITION_PANEL]).HasEditionToSave();
        }

        public override void CommitChanges(Action onEndCommit)
        {
            // The currently shown page is always saved first. The other page is saved only if it
            // still has edits, and onEndCommit is passed along so that it runs after the last
            // save.
            TabSubPanelState otherSubPanel = currentSubPanel == TabSubPanelState.CONTENT_EDITION_PANEL ? TabSubPanelState.COLLECTION_EDITION_PANEL : TabSubPanelState.CONTENT_EDITION_PANEL;
            EditTabSubPage otherPage = (EditTabSubPage)dictionaryOfSubPanel[otherSubPanel];
            ((EditTabSubPage)dictionaryOfSubPanel[currentSubPanel]).SaveCurrentEdition(() =>
            {
                if (otherPage.HasEditionToSave())
                    otherPage.SaveCurrentEdition(onEndCommit);
                else if (onEndCommit != null)
                    onEndCommit();
            });
        }

        public override void OnDidHide()
        {
            base.OnDidHide();
            if (Commerce.Instance.Editor != null)
            {
                Commerce.Instance.Session.SetCurrentCollection(null);
                // The cast selects the string overload of Load, so a null path unloads the editor.
                Commerce.Instance.Editor.Load((string) null);
                Commerce.Instance.EditorRootGameObject.SetActive(false);
            }
        }
        #endregion

    }
}
