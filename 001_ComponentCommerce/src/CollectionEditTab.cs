/*
 * Provides the edit sub-page for a collection. On show it reveals the collection panel and titles
 * it with the session's current collection name, or a placeholder when there is none. On hide it
 * hides the panel and clears the session's current collection. Unsaved state is read from the
 * collection tab controller's dirty flag, and saving asks the user first before handing off to
 * that controller.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce
{
    public class CollectionEditTab : EditTabSubPage
    {
        [SerializeField] private GameObject collectionContent;
        [SerializeField] private CollectionTabController collectionEditTab;
        [SerializeField] private Text currentContentName;

        public override void Initialize()
        {
            base.Initialize();
        }

        public void OnRequestSelected(object obj)
        {
        }

        // ----==== Specific Methods ===----- //

        public override void OnWillShow()
        {
            base.OnWillShow();
            collectionContent.SetActive(true);
            if (Commerce.Instance.Session.CurrentCollection != null)
            {
                currentContentName.text = Commerce.Instance.Session.CurrentCollection.Name;
            }
            else
            {
                currentContentName.text = "[New Album]";
            }
        }

        public override void OnDidHide()
        {
            base.OnDidHide();
            collectionContent.SetActive(false);
            if (Commerce.Instance.Session.CurrentCollection != null)
            {
                // Because the collection is cleared here, the next show displays "[New Album]"
                // unless a collection is set again before then.
                Commerce.Instance.Session.SetCurrentCollection(null);
            }
        }

        public override bool HasEditionToSave()
        {
            return collectionEditTab.isDirt;
        }

        /// <summary>
        /// If has something to save, requests saving the content
        /// </summary>
        public override void SaveCurrentEdition(Action onUserResponse = null)
        {
            // This does not check HasEditionToSave. Yes passes the caller's continuation to
            // SaveOrUpdateCollection, and No runs the continuation directly, without saving.
            Commerce.Instance.MessageBox.Show
            ("Save " + ((string) CommerceUtility.Intance.GetValueForKey(CommerceVariableKey.SINGULAR_COLLECTION_NAME)).FirstCharToUpper(),
                "", "Save current progress?",
                "", "Yes", "No",
                true, false, () => { collectionEditTab.SaveOrUpdateCollection(onUserResponse); },
                () => { if (onUserResponse != null) onUserResponse(); }, false, false);
        }
    }
}
