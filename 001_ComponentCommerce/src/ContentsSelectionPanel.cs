/*
 * Lists the user's songs and lessons split by state, plus their collections, in a single scrolling
 * table. Each serialized TableDataGroup takes the rows that match its adapter type. The scroll
 * view is rebuilt by joining every group's rows in list order. Showing the panel resets two load
 * flags, clears the scroll and sends the contents request and, when there are more than three
 * groups, the collections request. Rows that are selected or acted on lead to the edit screen,
 * publishing, withdrawing from review or deletion, each behind a confirmation popup, and each
 * success triggers a fresh refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;

namespace Component_Commerce
{
    public class ContentsSelectionPanel : HomeTabSubPanel<ContentsTab.TabSubPanelState>
    {
        #region Parameters

        /// <summary>
        /// Order matters: GetScrollDataList joins the groups' rows in this order. The list's length
        /// also decides whether collections are fetched, since TryRefreshContents asks for them
        /// only when there are more than three groups.
        /// </summary>
        [UnityEngine.SerializeField]
        private List<TableDataGroup> tableDataGroupList;

        /// <summary>
        /// Taken from this same GameObject in Initialize, so it is null until Initialize has run.
        /// </summary>
        private StudioScrollController tableScroll;

        /// <summary>
        /// The two load flags are cleared in OnWillShow and set by the matching response callback
        /// in TryRefreshContents, whether that request succeeded or failed.
        /// </summary>
        private bool contentsLoaded = false;
        private bool collectionsLoaded = false;

        /// <summary>
        /// True only after both the contents and the collections callbacks have run since the last
        /// OnWillShow.
        /// </summary>
        private bool AlldataLoaded
        {
            get
            {
                return collectionsLoaded && contentsLoaded;
            }
        }
            
        #endregion

        #region Public methods

        [UsedImplicitly]
        public void ButtonGotoRequests()
        {

            Commerce.Instance.HomeController.ChangeTabCheckingSave("Requests");
        }

        [UsedImplicitly]
        public void ButtonGotoCollectionsScreen()
        {
            Commerce.Instance.HomeController.EditCollections();
        }

        [UsedImplicitly]
        public void ButtonAddNewSong()
        {
            // Asks the owning tab to switch to the requesting panel. Nothing happens if no handler
            // is subscribed.
            onRequestChangeToOtherPanel?.Invoke(ContentsTab.TabSubPanelState.REQUESTING_PANEL);
        }

        #endregion

        #region Override Home Tab Subpanel

        /// <summary>
        /// Every group shares the custom-action handler and the same scroll reload. Selection is
        /// routed by adapter type: the two collection types go to OnCollectionSelected and every
        /// other type goes to OnContentSelected. Handlers are added with +=, so each call adds
        /// another subscription.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            tableScroll = GetComponent<StudioScrollController>();
            tableDataGroupList.ForEach((group) =>
            {
                group.Initialize();
                    if (group.TableAdapterType == TableAdapterType.WorkingCollection || group.TableAdapterType == TableAdapterType.PublishedCollection)
                    {
                        group.CustomAction += OnContentCustomAction;
                        group.Selected += OnCollectionSelected;
                        // Rebuilds the whole scroll from all groups, not just this one, so the
                        // order across groups is kept.
                        group.RequestUpdateScroll = () =>
                        {
                            tableScroll.Load(GetScrollDataList(), false, true);
                        };
                    }
                    else
                    {
                        group.CustomAction += OnContentCustomAction;
                        group.Selected += OnContentSelected;
                        group.RequestUpdateScroll = () =>
                        {
                            tableScroll.Load(GetScrollDataList(), false, true);
                        };

                    }
            }
            );
        }

        /// <summary>
        /// Concatenates each group's view elements. For example, groups holding 2, 0 and 3 rows
        /// give 5 entries: the first group's 2, then the third group's 3.
        /// </summary>
        private List<ScrollObjectData> GetScrollDataList()
        {
            var dataList = new List<ScrollObjectData>();
            for (var i = 0; i < tableDataGroupList.Count; i++)
            {
                dataList.AddRange(tableDataGroupList[i].GetViewElementsList());
            }
            return dataList;
        }

        /// <summary>
        /// The flags are reset before the refresh so that AllRequestsFinished waits for this
        /// round's responses. Loading an empty list clears the previous rows while the requests are
        /// in flight. Passing true makes a failed request show the network popup.
        /// </summary>
        public override void OnWillShow()
        {
            base.OnWillShow();
            contentsLoaded = false;
            collectionsLoaded = false;
            UpdateTableColumns();
            tableScroll.ResetPosition();
            tableScroll.Load(new List<ScrollObjectData>(), false, true);
            TryRefreshContents(true);

        }

        /// <summary>
        /// Runs on every show, so the column follows the current session user. Column index 2 is
        /// shown only to teachers, and only in the three content-instance groups. Collection groups
        /// are left as they are.
        /// </summary>
        private void UpdateTableColumns()
        {
            foreach (TableDataGroup group in tableDataGroupList)
            {
                if(group.TableAdapterType == TableAdapterType.WorkingInstace || group.TableAdapterType == TableAdapterType.ApprovedInstance ||group.TableAdapterType == TableAdapterType.ReviewInstance)
                {
                    group.adapter.ToggleColumnVisibility(2,Commerce.Instance.Session.User.IsTeacher);
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// On a failed navigation, shows the network popup. Its callback refreshes with showError
        /// false, so a second failure stays silent.
        /// </summary>
        private void GotoEditCallback(bool success)
        {
            if (!success)
            {
                Commerce.Instance.ShowPopupNetworkProblem(() =>
                    {
                        TryRefreshContents(false);
                    }
                );
            }
        }

        /// <summary>
        /// Only Content payloads are handled, so any other object is ignored. The ids are matched
        /// exactly and are case-sensitive ("Delete" and "publish"). Any other id does nothing.
        /// </summary>
        private void OnContentCustomAction(string id, object obj)
        {
            var content = obj as Content;
            if (content == null)
            {
                return;
            }

            if(id == "Delete")
            {
                TryCheckContentRemoval(content);
            }

            if(id == "publish")
            {
                // The cancel callback is empty, so declining leaves everything as it was.
                Commerce.Instance.MessageBox.Show("Publish Song",content.Name,"Once you publish your song it will be visible for all users. This action cannot be undone.", string.Empty,"Publish","Cancel",acceptDefaultPopupType,false, ()=>
                {
                    TryPublishContent(content);
                },
                    () =>
                    {
                        
                    }, false, false);
            }
        }

        /// <summary>
        /// Waiting stays on until the server answers. On success the lists are refreshed before the
        /// confirmation box is shown. On failure only the network popup appears and the lists are
        /// kept.
        /// </summary>
        private void TryPublishContent(Content content)
        {

            Commerce.Instance.Waiting = true;

            WebApi.ContentPublish(content.Id, (bool success) =>
              {
                  if (success)
                  {
                      Commerce.Instance.Waiting = false;
                      TryRefreshContents(false);
                      Commerce.Instance.MessageBox.Show("Publish Song", content.Name, "Your song has been published successfuly.", string.Empty, "Ok", "", acceptDefaultPopupType, false, null, null, false, false);
                  }
                  else
                  {
                      Commerce.Instance.ShowPopupNetworkProblem(null);
                      Commerce.Instance.Waiting = false;
                  }
              });
        }

        /// <summary>
        /// Only a Published collection needs a confirmation before editing. Every other state opens
        /// the editor straight away.
        /// </summary>
        private void OnCollectionSelected(object obj)
        {  
            var collection = obj as Collection;
            if (collection == null)
            {
                return;
            }

            string message = null;
            switch(collection.State)
            {
                case (CollectionState.Published):
                    message = StringTable.CollectionEditActiveMessage;
                    break;
            }
                
            if (string.IsNullOrEmpty(message))
            {
                Commerce.Instance.HomeController.GotoEdit(collection, GotoEditCallback);
            }
            else
            {
                Commerce.Instance.MessageBox.Show(
                    StringTable.CollectionEditTitle, collection.Name, message, null, "EDIT", "CANCEL",
                    acceptDefaultPopupType, false, () => 
                    {
                        Commerce.Instance.HomeController.GotoEdit(collection, GotoEditCallback);
                    }
                    , null, false, false);
            }
        }

        /// <summary>
        /// ToApprove and Approved content need confirmation. For Approved content, lessons always
        /// pass true to GetContentActiveEditText, while songs pass the user's trusted status. Any
        /// other state, such as Working, opens the editor directly.
        /// </summary>
        private void OnContentSelected(object obj)
        {
            var content = obj as Content;
            if (content == null)
            {
                return;
            }

            string message = null;
            switch(content.State)
            {
                case ContentState.ToApprove:
                    message = StringTable.ContentEditReviewMessage;
                    break;
                case ContentState.Approved:
                    //lessons are always editable!
                    if (content.IsLesson)
                        message = StringTable.GetContentActiveEditText("Lesson", "a class", true);
                    else
                    message = StringTable.GetContentActiveEditText("Song", "an album", Commerce.Instance.Session.User.IsTrustedUser());
                    break;
            }

            if (string.IsNullOrEmpty(message))
            {
                Commerce.Instance.HomeController.GotoEdit(content, GotoEditCallback);
            }
            else
            {
                Commerce.Instance.MessageBox.Show(
                    "Edit " + (content.IsLesson ? "Lesson" : "Song"), content.Name, message, null, "EDIT", "CANCEL",
                    acceptDefaultPopupType, false, () => 
                    {
                        Commerce.Instance.HomeController.GotoEdit(content, GotoEditCallback);
                    }
                    , null, false, false);
            }
        }

        private void OnItemSelected(object item, EditTab.TabSubPanelState panel)
        {
        }
            

        /// <summary>
        /// Each instance group receives only the contents whose state matches its type: Working,
        /// ToApprove or Approved. Null entries are skipped. Contents in any other state appear in
        /// no group, and the collection groups are not touched here.
        /// </summary>
        private void SetContentDataInLists(List<Content> contents)
        {
            tableDataGroupList.ForEach((TableDataGroup tableGroup) =>
                {                 
                    switch (tableGroup.TableAdapterType)
                    {
                        case (TableAdapterType.WorkingInstace):
                            {
                                tableGroup.SetSource(contents.Where((Content s) => { return s != null && s.State == ContentState.Working; }).Cast<object>(),false);
                            }
                            break;
                        case (TableAdapterType.ReviewInstance):
                            {
                                tableGroup.SetSource(contents.Where((Content s) => { return s != null && s.State == ContentState.ToApprove; }).Cast<object>(), false);
                            }          
                            break;
                        case (TableAdapterType.ApprovedInstance):
                            {
                                tableGroup.SetSource(contents.Where((Content s) => { return s != null && s.State == ContentState.Approved; }).Cast<object>(), false);
                            }

                            break;
                    }
                }
            );
        
        }

        /// <summary>
        /// Splits collections between the Working and Published groups, skipping nulls. Content
        /// groups are untouched.
        /// </summary>
        private void SetCollectionDataInLists(List<Collection> collections)
        {
            tableDataGroupList.ForEach((TableDataGroup tableGroup) =>
                {
                    switch (tableGroup.TableAdapterType)
                    {
                        case (TableAdapterType.WorkingCollection):
                            {
                                tableGroup.SetSource(collections.Where((Collection s) => { return s != null && s.State == CollectionState.Working; }).Cast<object>(), false);
                            }
                            break;
                        case TableAdapterType.PublishedCollection:
                            {
                                tableGroup.SetSource(collections.Where((Collection s) => { return s != null && s.State == CollectionState.Published; }).Cast<object>(), false);
                            }
                            break;
                    }
                }
            );
        }

        private void UpdateTableScrollData()
        {
            tableScroll.Load(GetScrollDataList(), false, true);
        }

        /// <summary>
        /// ToApprove content is not deleted. After confirmation it is set back to Working, which
        /// takes it off the approval list, and the early return skips the server removal check. For
        /// all other states the server first reports what removal would do, and the popup text
        /// follows from that answer.
        /// </summary>
        private void TryCheckContentRemoval(Content content)
        {
            string popupTitle = string.Empty;
            string popupMessage = string.Empty;
            bool canDelete = false;
            if(content.State == ContentState.ToApprove)
            {
                popupTitle = StringTable.ContentToApproveRemovalTitle;
                popupMessage = StringTable.ContentToApproveRemovalMessage;
                DisplayYesNoPopupForCurrentContent(content.Name, popupTitle, popupMessage, () =>
                {
                    Commerce.Instance.Waiting = true;
                    Commerce.Instance.Session.ChangeContentStatus(content, ContentState.Working, (bool success) =>
                    {
                        Commerce.Instance.Waiting = false;
                        if (success)
                        {
                            TryRefreshContents(false);
                        }
                        else
                        {
                            Commerce.Instance.MessageBox.Show("Error Removing Song", "Could not remove your song from the approving list.", null, null, "Ok", null, acceptDefaultPopupType, false, null, null, false, false);
                        }
                    });
                });
                return;
            }
    

            Commerce.Instance.Waiting = true;

            // Only the permission-denied answer clears canDelete. Any answer not matched below
            // gets the lesson wording.
            Commerce.Instance.Session.TryCheckContentRemoval(content.Id, (WebResults.ContentRemoveCheck response) =>
            {
                Commerce.Instance.Waiting = false;
                canDelete = true;
                if (response == WebResults.ContentRemoveCheck.SongWillBeBackInThePool)
                {
                    popupTitle = StringTable.ContentDeleteTitle;
                    popupMessage = "Are you sure you want to release this back to the request pool? You will lose any work you've done on it.";
                }
                else if (response == WebResults.ContentRemoveCheck.SongWillBeDeleted)
                {
                    popupTitle = StringTable.ContentDeleteTitle;
                    popupMessage = "Are you sure you want to delete this song? You won't be able to work on it or use it in any albums.";
                }
                else if (response == WebResults.ContentRemoveCheck.UserDontHavePermissionToDeleteThisSong)
                {
                    popupTitle = StringTable.ContentDeleteTitle;
                    popupMessage = "You do not have permission to delete this song.";
                    canDelete = false;
                }
                else
                {
                    popupTitle = "Remove Lesson";
                    popupMessage = "Are you sure you want to delete this lesson? You won't be able to work on it or use it in albums and classes anymore.";
                }
                // The popup is shown in every case. When canDelete is false, choosing YES just
                // closes it without deleting anything.
                DisplayYesNoPopupForCurrentContent(content.Name, popupTitle, popupMessage, () =>
                {
                    if (canDelete)
                    {
                        TryDeleteContent(content);
                    }
                });

            });
        }

        /// <summary>
        /// The NO button has no action, so it only closes the popup.
        /// </summary>
        private void DisplayYesNoPopupForCurrentContent(string name, string title, string description, Action yesAction)
        {
            Commerce.Instance.MessageBox.Show(title, name, description, null, "YES", "NO", acceptDefaultPopupType,
                false, yesAction, null, false, false);
        }

        /// <summary>
        /// If deletion succeeds, the lists are refreshed. If it fails, each known attachment result
        /// shows its own message, and any other result shows the generic network popup.
        /// </summary>
        private void TryDeleteContent(Content content)
        {
            Commerce.Instance.Waiting = true;
            Commerce.Instance.Session.TryDeleteContent(content, (bool success, WebResults.ContentRemove result) =>
            {
                Commerce.Instance.Waiting = false;
                if (success)
                {
                    TryRefreshContents(false);
                }
                else
                {
                    if(result == WebResults.ContentRemove.UserCantDeleteASongThatIsAttachedToAClassOrAlbum)
                    {
                        Commerce.Instance.MessageBox.Show(StringTable.ContentDeleteTitle, content.Name, "You can't remove lesson that is being used in an album or class.", null, "OK", "", acceptDefaultPopupType, false, null, null, false, false);
                    }
                    else if(result == WebResults.ContentRemove.UserCantDeleteASongThatIsAttachedToAClass)
                    {
                        Commerce.Instance.MessageBox.Show(StringTable.ContentDeleteTitle, content.Name, "You can't remove lesson that is being used in a class.", null, "OK", "", acceptDefaultPopupType, false, null, null, false, false);
                    }
                    else if(result == WebResults.ContentRemove.UserCantDeleteASongThatIsAttachedToAnAlbum)
                    {
                        Commerce.Instance.MessageBox.Show(StringTable.ContentDeleteTitle, content.Name, "You can't remove lesson that is being used in an album.", null, "OK", "", acceptDefaultPopupType, false, null, null, false, false);
                    }
                    else
                    {
                        Commerce.Instance.ShowPopupNetworkProblem(null);
                    }
                }
            });
        }

        /// <summary>
        /// Both requests are sent at once without waiting for each other, so they may answer in
        /// either order. Each callback sets its own flag, and whichever finishes second calls
        /// AllRequestsFinished.
        /// </summary>
        private void TryRefreshContents(bool showError)
        {
            
            Commerce.Instance.Waiting = true;

            //Refresh Contents
            Commerce.Instance.Session.TryUpdateContents((bool success, List<Content> listContents) =>
            {
                // The flag is set even on failure, so a failed request still counts toward
                // AlldataLoaded.
                contentsLoaded = true;
                Commerce.Instance.Waiting = false;
                if (success)
                {
                    SetContentDataInLists(listContents);
                }
                else if (showError)
                {
                    // The content groups are emptied only when errors are shown. With showError
                    // false, a failure keeps the rows from the last successful load.
                    SetContentDataInLists(new List<Content>());
                    Commerce.Instance.ShowPopupNetworkProblem(null);
                }
                UpdateTableScrollData();
                if (AlldataLoaded)
                {
                    AllRequestsFinished();
                }

            });

            // With three or fewer groups, collectionsLoaded stays false. AlldataLoaded then never
            // becomes true, and the contents callback alone updates the scroll.
            if (tableDataGroupList.Count > 3)
            {
                //Refresh Collections
                Commerce.Instance.Session.TryGetAllCollections((bool success, List<Collection> listCollection) =>
                {
                    // This callback does not reload the scroll itself. New collection rows appear
                    // when AllRequestsFinished runs, or on a later scroll update.
                    collectionsLoaded = true;
                    if (success)
                    {
                        SetCollectionDataInLists(listCollection);
                    }
                    else if (showError)
                    {
                        Commerce.Instance.ShowPopupNetworkProblem(null);
                    }
                    if (AlldataLoaded)
                    {
                        AllRequestsFinished();
                    }
                });
            }


        }

        /// <summary>
        /// After the first full load both flags stay true until the next OnWillShow. Later
        /// refreshes, such as those after a delete or a publish, therefore call this from every
        /// callback as it arrives.
        /// </summary>
        private void AllRequestsFinished()
        {
            Commerce.Instance.Waiting = false;
            UpdateTableScrollData();
        }


        #endregion


    }

}
