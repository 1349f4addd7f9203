/*
 * Serves as the base for edit sub-panels, which report pending edits and save them with an
 * optional completion callback; the base save does nothing and never calls it.
 */
using System;
using JetBrains.Annotations;

namespace Component_Commerce
{
    public abstract class EditTabSubPage:HomeTabSubPanel<EditTab.TabSubPanelState>
    {
        #region Parameters
        public abstract bool HasEditionToSave();
        #endregion

        #region abstract public Methods
        [UsedImplicitly]
        public void SaveCurrentEdition()
        {
            // This parameterless overload can be bound to UI events and saves with no callback.
            SaveCurrentEdition (null);
        }

        public virtual void SaveCurrentEdition(Action onUserResponse)
        {
        }
        #endregion
    }
}
