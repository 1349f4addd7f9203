/*
 * Base for sub-panels inside a home tab. Each carries an id set in the inspector, and showing or
 * hiding it toggles its GameObject; it asks its parent tab for a switch through
 * onRequestChangeToOtherPanel, which the tab assigns.
 */
using System;
using UnityEngine;

namespace Component_Commerce
{
    public class HomeTabSubPanel<T> : Panel
    {
        public Action<T> onRequestChangeToOtherPanel;

        /// <summary>
        /// The sub-panels' message boxes are of the default type: the message centred.
        /// </summary>
        protected bool acceptDefaultPopupType = true;

        #region Unity methods

        public T GetSubPanelType()
        {
            return SubPanelType;
        }

        [SerializeField] private T SubPanelType;

        #endregion

        #region Methods

        public virtual void Initialize()
        {
            // Sub-panels start inactive until their tab shows one.
            gameObject.SetActive(false);
        }

        #endregion

        #region Overried Methods

        public override void OnDidHide()
        {
            base.OnDidHide();
            gameObject.SetActive(false);
        }

        public override void OnWillShow()
        {
            base.OnWillShow();
            gameObject.SetActive(true);
        }
        #endregion
    }
}
