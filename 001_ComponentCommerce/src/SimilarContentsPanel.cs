/*
 * Shows a list of similar content requests in one table group. SetSimilarRequests fills the group,
 * and OnWillShow loads the scroll from it, so the data must be set before the panel is shown.
 * Selecting a row opens the editor, behind a confirmation for ToApprove and Approved content.
 * Custom actions are only logged.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
namespace Component_Commerce
{
    public class SimilarContentsPanel : HomeTabSubPanel<ContentsTab.TabSubPanelState>
    {
        #region Parameters
        [UnityEngine.SerializeField]
        private TableDataGroup similarRequestsGroup;

        private StudioScrollController tableScroll;
        #endregion

        #region Override Home Tab Subpanel
        public override void Initialize()
        {
            base.Initialize();
            tableScroll = GetComponent<StudioScrollController>();
            similarRequestsGroup.Initialize();
            similarRequestsGroup.CustomAction += OnContentCustomAction;
            similarRequestsGroup.Selected += OnContentSelected;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The contents are only handed to the group here. The scroll picks them up on the next
        /// OnWillShow.
        /// </summary>
        public void SetSimilarRequests(IEnumerable<Content> similarContents)
        {
            this.similarRequestsGroup.SetSource(similarContents.Cast<object>(), false);
        }

        public override void OnWillShow()
        {
            base.OnWillShow();
            tableScroll.ResetPosition();
            tableScroll.Load(similarRequestsGroup.GetViewElementsList(),false,true);
        }

        private void OnContentCustomAction(string id, object obj)
        {
            var content = obj as Content;
            if (content == null)
            {
                return;
            }

            Debug.Log(id + " - " + obj);
        }

        private void OnContentSelected(object obj)
        {
            var content = obj as Content;
            if (content == null)
            {
                return;
            }

            string message = null;
            switch (content.State)
            {
                case ContentState.ToApprove:
                    message = StringTable.ContentEditReviewMessage;
                    break;
                // Approved content always uses the not-trusted message here, whatever the user's
                // status.
                case ContentState.Approved:
                    message = StringTable.ContentEditActiveMessageNotTrusted;
                    break;
            }

            if (string.IsNullOrEmpty(message))
            {
                Commerce.Instance.HomeController.GotoEdit(content, GotoEditCallback);
            }
            else
            {
                Commerce.Instance.MessageBox.Show(StringTable.ContentEditTitle, content.Name, message, null, "EDIT", "CANCEL",
                    acceptDefaultPopupType, false, () =>
                    {
                        Commerce.Instance.HomeController.GotoEdit(content, GotoEditCallback);
                    }, null, false, false);
            }
          
        }

        /// <summary>
        /// A failed navigation shows the network popup with no retry action.
        /// </summary>
        private void GotoEditCallback(bool success)
        {
            if (!success)
            {
                Commerce.Instance.ShowPopupNetworkProblem(null);
            }
        }
        #endregion
    }

}
