/*
 * Edit view for the tracks of the current collection. It loads tracks from the session and shows
 * them in a scroll list. Row actions (set or edit a song, remove a song, delete a track, drag to
 * reorder) and the add and remove buttons become session requests. Each request sets
 * Commerce.Instance.Waiting before the call and clears it in the callback, and the local
 * tracksList changes only after the server reports success. UpdateTrackList then pushes the list
 * to the scroll. Track positions travel as 1-based strings in TrackOrder and become 0-based list
 * indexes through TrackNumberToTrackIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Debug     = UnityEngine.Debug;
using Object    = UnityEngine.Object;
using Random    = UnityEngine.Random;

namespace Component_Commerce
{

    public class CollectionTracksTab : HomeTabSubPanel<CollectionTabController.TabSubPanelCollectionState>
    {
        [SerializeField]    private DraggableItemsManager       draggableManager;
        [SerializeField]    private DraggableDropArea           draggableDropArea;
        [SerializeField]    private CollectionPickSongsPanel    pickTrackPanel;
        [SerializeField]    private CollectionTracksTabController tracksSubPanelController;
        [SerializeField]    private CollectionTracksController  tracksController;
        [SerializeField]    private TrackDataItem               trackEmptyPrototype;
        [SerializeField]    private StudioScrollController      scroll;
        [SerializeField]    private Text                        pickTrackInfoLabel;
        [SerializeField]    private Button                      cancelButton;
        
        /// <summary>
        /// Raised after every scroll reload and after a song is assigned, so listeners can read
        /// GetNumberOfTracks.
        /// </summary>
        public Action OnTracksChanged;
        public event Action OnGoToChooseSongTab;
        public event Action OnGoToAddTracksTab;
        
        /// <summary>
        /// Local copy of the collection's tracks in display order. After UpdateTrackList(true)
        /// renumbers, index i holds track number i+1.
        /// </summary>
        private List<TrackData> tracksList;
        /// <summary>
        /// Format for the pick panel label: {0} is the track number text and {1} is the collection
        /// name.
        /// </summary>
        private readonly string pickTrackInfo = "Choose track {0} for album {1}";

        /// <summary>
        /// Set by GoToChooseSongPanel and read by ConfirmSelectTrack when the pick comes back: the
        /// row to refresh on screen and its 0-based list index.
        /// </summary>
        private TrackDataItem   lastSelectedSong;
        private int selectedTrack;

        //----------------------------------------------------------------------------
        public override void Initialize()
        {
            base.Initialize();

            // The list must exist before UpdateTrackList below loads it into the scroll.
            tracksList = new List<TrackData>();

            // Songs picked in the pick panel come back through SetSelectedSong.
            pickTrackPanel.OnSongSelected += SetSelectedSong;
            tracksController.Initialize();
            // The tracks controller's add and remove buttons map to server requests, and remove
            // always targets the last track.
            tracksController.OnAddNewTrack += RequestAddTrack;
            tracksController.OnRemoveTrack += RequestRemoveLastTrack;
            UpdateTrackList(false);
            cancelButton.onClick.AddListener(GoToAddTracksTab);

            // The drag manager also receives each row's custom actions, which AddTrackToTable
            // hooks up.
            draggableManager.Initialize();
        }

        //----------------------------------------------------------------------------
        public int GetNumberOfTracks()
        {
            // The list is null until Initialize runs.
            if (tracksList == null)
                return 0;

            return tracksList.Count();
        }

        //----------------------------------------------------------------------------
        public void GoToAddTracksTab()
        {
            // Switches back to the list sub-panel before notifying listeners.
            tracksSubPanelController.ChangePanel(CollectionTracksTabController.TabSubPanelCollectionTracksState.ADD_TRACKS_PANEL);
            OnGoToAddTracksTab?.Invoke();
        }

        //----------------------------------------------------------------------------
        public override void OnWillShow()
        {
            base.OnWillShow();
            // Starts empty and rebuilds from the server each time the tab is shown. With no
            // current collection, the controller is set to zero tracks and nothing is loaded.
            tracksList = new List<TrackData>();
            if (CurrentCollection != null)
                RequestGetAllTacksForAlbum();
            else
                tracksController.SetNumberOfTracks(0);
        }

        //----------------------------------------------------------------------------
        public override void OnDidHide()
        {
            base.OnDidHide();
            // This reload runs on the old list and raises OnTracksChanged once more. After that
            // the pick state and sub-panel are reset, the list is replaced and the scroll is
            // cleared.
            UpdateTrackList(false);
            lastSelectedSong = null;
            tracksSubPanelController.ChangeToStartPanel();
            tracksList = new List<TrackData>();
            scroll.Clear();
        }
        
        //----------------------------------------------------------------------------
        private void AddTrackToTable(TrackData trackdata)
        {
            // A null argument means a new empty slot whose TrackOrder is the next number. For
            // example, with 3 tracks it becomes "4".
            if (trackdata == null)
            {
                trackdata = new TrackData
                            {
                                    TrackOrder    = (tracksList.Count + 1).ToString(),
                                    ItemReference = trackEmptyPrototype,
                                    ElementHeight = trackEmptyPrototype.GetHeight(),
                                    OnCustomAction = OnCustomAction
                            };
            }
            else
            {
                // Server tracks use the same prototype. Data is copied from Song so the row shows
                // the assigned song, or the empty layout when Song is null.
                trackdata.ItemReference = trackEmptyPrototype;
                trackdata.ElementHeight = trackEmptyPrototype.GetHeight();
                trackdata.Data          = trackdata.Song;
                trackdata.OnCustomAction = OnCustomAction;
            }

            // Both branches assign the tab handler with =, so the drag manager is added once after
            // it and handlers do not pile up on a row.
            trackdata.OnCustomAction += draggableManager.OnCustomAction;
            tracksList.Add(trackdata);
            // The scroll reloads once per added track, so loading n tracks reloads it n times.
            UpdateTrackList(false);
        }
        
        //----------------------------------------------------------------------------
        private void RequestGetAllTacksForAlbum()
        {
            Commerce.Instance.Waiting = true;
            // The callback clears Waiting, sets the controller count, then appends tracks in the
            // order the server returned them. Their TrackOrder strings are kept, not renumbered.
            Commerce.Instance.Session.TryUpdateTracksForCollection(CurrentCollection.Id.ToString(), (success, tracks) =>
                                                                   {
                                                                       Commerce.Instance.Waiting = false;
                                                                       if (success)
                                                                       {
                                                                           tracksController.SetNumberOfTracks(tracks.Count);
                                                                           foreach (TrackData track  in tracks)
                                                                               AddTrackToTable(track);
                                                                       }
                                                                       else
                                                                           Debug.Log("Error fetched tracks for album: " + CurrentCollection.Id);
                                                                   });
        }
        
        //----------------------------------------------------------------------------
        private void RequestReorderTracks(string trackOrderFrom, string trackOrderTo)
        {
            Commerce.Instance.Waiting = true;
            // Positions are sent as 1-based strings, and the same move is applied locally only on
            // Success.
            Commerce.Instance.Session.TryReorderTrackForCollection(CurrentCollection.Id.ToString(),
                                                                   trackOrderFrom,
                                                                   trackOrderTo,
                                                                   result =>
                                                                   {
                                                                       Commerce.Instance.Waiting = false;
                                                                       if (result == WebResults.TrackResult.Success)
                                                                       {
                                                                           // Example: moving from "2" to "4" moves list index 1
                                                                           // to index 3, and the reload then renumbers
                                                                           // TrackOrder.
                                                                           MoveTrack(TrackNumberToTrackIndex(trackOrderFrom), TrackNumberToTrackIndex(trackOrderTo));
                                                                           CheckPublishedAlbumMessage();
                                                                       }
                                                                       else if (WebResults.TrackResult.PositionOrderInvalid       == result
                                                                                || WebResults.TrackResult.PositionOrderEmpty      == result
                                                                                || WebResults.TrackResult.PositionGreaterThanMaxPosition == result)
                                                                       {
                                                                           // The three position results share one message.
                                                                           // Every other failure shows the network popup.
                                                                           Commerce.Instance.MessageBox.Show("Invalid Track Reorder",
                                                                                                             "",
                                                                                                             "You tried to move a track to an invalid position.");
                                                                       }
                                                                       else
                                                                           Commerce.Instance.ShowPopupNetworkProblem();
                                                                   });
        }

        //----------------------------------------------------------------------------
        private void RequestAddTrack()
        {
            Commerce.Instance.Waiting = true;
            // Reads Session.CurrentCollection directly, which is the same value the
            // CurrentCollection property returns.
            Commerce.Instance.Session.TryAddTrackToCollection(Commerce.Instance.Session.CurrentCollection.Id.ToString(),
                                                              result =>
                                                              {
                                                                  Commerce.Instance.Waiting = false;
                                                                  if (result == WebResults.TrackResult.Success)
                                                                  {
                                                                      // The new slot gets the next number and no song, and
                                                                      // the controller count is then synced to the list
                                                                      // size.
                                                                      AddTrackToTable(null);
                                                                      tracksController.SetNumberOfTracks(tracksList.Count);
                                                                      CheckPublishedAlbumMessage();
                                                                  }
                                                                  else
                                                                      Debug.Log("Error adding new track!");
                                                              });
        }
        
        //----------------------------------------------------------------------------
        private void RequestRemoveSongFromTrack(TrackDataItem itemData, string idAlbum)
        {
            Commerce.Instance.Waiting = true;
            // Sends "0" as the song id for this track number to empty the slot. The row is cleared
            // locally only on Success.
            Commerce.Instance.Session.TryUpdateTrack(idAlbum,
                                                     itemData.TrackIndex,
                                                     "0",
                                                     result =>
                                                     {
                                                         Commerce.Instance.Waiting = false;
                                                         if (result == WebResults.TrackResult.Success)
                                                         {
                                                             ClearTrack(itemData);
                                                             CheckPublishedAlbumMessage();
                                                         }
                                                         else
                                                             Commerce.Instance.ShowPopupNetworkProblem();
                                                     });
        }

        //----------------------------------------------------------------------------
        private void ClearTrack(TrackDataItem itemData)
        {
            // The slot and its number stay. Only the song fields on the data and the row display
            // are reset.
            int track = TrackNumberToTrackIndex(itemData.TrackIndex);
            tracksList[track].Data    = null;
            tracksList[track].Song    = null;
            tracksList[track].IdSong  = "";
            itemData.ClearData();
        }
        
        //----------------------------------------------------------------------------
        private void RequestRemoveLastTrack()
        {
            // With an empty list, nothing is sent.
            if (tracksList.Count > 0)
                RequestRemoveTrack(tracksList.Last().TrackOrder);
        }
        
        //----------------------------------------------------------------------------
        private void RequestRemoveTrack(string trackOrder)
        {
            // After success, the track number is parsed back into an index, so it must be a row's
            // 1-based TrackOrder.
            if (tracksList.Count > 0)
            {
                Commerce.Instance.Waiting = true;
                Commerce.Instance.Session.TryDeleteTrackForCollection(CurrentCollection.Id.ToString(),
                                                                      trackOrder,
                                                                      result =>
                                                                      {
                                                                          Commerce.Instance.Waiting = false;
                                                                          if (result)
                                                                          {
                                                                              // The removal renumbers the remaining tracks. For
                                                                              // example, deleting "2" of 4 leaves "1", "2" and
                                                                              // "3".
                                                                              RemoveTrackFromTable(TrackNumberToTrackIndex(trackOrder));
                                                                              tracksController.SetNumberOfTracks(tracksList.Count);
                                                                              CheckPublishedAlbumMessage();
                                                                          }
                                                                          else
                                                                              Commerce.Instance.MessageBox.Show("Error Removing Track",
                                                                                                                "",
                                                                                                                "An unknow error occurred while trying to remove a track.");
                                                                      });
            }
        }
        
        //----------------------------------------------------------------------------
        private void RemoveTrackFromTable(int index)
        {
            // index must be in range, because RemoveAt throws otherwise. The reload renumbers so
            // TrackOrder stays contiguous.
            if (tracksList.Count > 0)
            {
                tracksList.RemoveAt(index);
                UpdateTrackList(true);
            }
        }

        //----------------------------------------------------------------------------
        private void OnCustomAction(string actionName, object item)
        {
            // Only items that arrive as TrackDataItem are handled. Other action names, including
            // "beginDrag", are ignored here.
            TrackDataItem itemData = item as TrackDataItem;
            if(itemData != null)
                if (actionName == "set" || actionName == "edit")
                    GoToChooseSongPanel(itemData.TrackIndex, itemData);
                else if (actionName == "removeSong")
                    RequestRemoveSongFromTrack(itemData, CurrentCollection.Id.ToString());
                else if (actionName == "delete")
                    RequestRemoveTrack(itemData.TrackIndex);
                else if(actionName == "endDrag")
                {
                    // On drop, the pointer position is resolved to the rows above and below it in
                    // the scroll content. Either one may be null.
                    var indexFrom             = TrackNumberToTrackIndex(itemData.TrackIndex);
                    var elementUntilTopIndex  = draggableDropArea.GetElementInBetweenPosition(Input.mousePosition, scroll.GetEnhancedScroller().ScrollRect.content);
                    MoveTrackToBetweenElements(indexFrom, elementUntilTopIndex[0] == null ? null : elementUntilTopIndex[0].GetComponent<TrackDataItem>(), elementUntilTopIndex[1] == null ? null : elementUntilTopIndex[1].GetComponent<TrackDataItem>());
                }
        }

        //----------------------------------------------------------------------------
        private void MoveTrackToBetweenElements(int indexFrom, TrackDataItem topElement, TrackDataItem botElement)
        {
            // indexTo stays -1 when neither neighbour is found, and that cancels the move. With no
            // row below, the target is just after the top row; otherwise it is the bottom row's
            // index.
            int indexTo = -1;
            if (topElement == null && botElement == null)
                indexTo = -1;
            else if (botElement == null)
                indexTo = TrackNumberToTrackIndex(topElement.GetComponent<TrackDataItem>().TrackIndex) + 1;
            
            else if(topElement == null)
                indexTo = TrackNumberToTrackIndex(botElement.GetComponent<TrackDataItem>().TrackIndex);
            
            else
               indexTo = TrackNumberToTrackIndex(botElement.GetComponent<TrackDataItem>().TrackIndex);

            // Taking the dragged row out first shifts later rows up by one, so a downward target
            // drops by one. Example: dragging index 1 to between indexes 3 and 4 gives indexTo 4,
            // which becomes 3.
            if (indexFrom < indexTo)
                indexTo--;

            // Dropping in place, or with no neighbours, sends nothing.
            if (indexFrom != indexTo && indexTo != -1)
                RequestReorderTracks(TrackIndexToTrackNumber(indexFrom).ToString(), TrackIndexToTrackNumber(indexTo).ToString());
        }
        
        //----------------------------------------------------------------------------
        private void MoveTrack(int indexFrom, int indexTo)
        {
            // Removes the row and then inserts it. indexTo has already been adjusted for the
            // removal.
            var tmpTrack = tracksList[indexFrom];
            tracksList.RemoveAt(indexFrom);
            tracksList.Insert(indexTo, tmpTrack);
            UpdateTrackList(true);
        }

        //----------------------------------------------------------------------------
        private void GoToChooseSongPanel(string trackNumber, object chooseEntry)
        {
            // The label shows the raw track number text and the collection name.
            pickTrackInfoLabel.text = string.Format(pickTrackInfo, trackNumber, CurrentCollection.Name);

            // These two fields stay set until the next choice and are consumed when the pick
            // returns to ConfirmSelectTrack.
            selectedTrack     = TrackNumberToTrackIndex(trackNumber);
            lastSelectedSong  = (TrackDataItem) chooseEntry;
            
            ShowChooseTracksPanel();
            OnGoToChooseSongTab?.Invoke();
        }

        //----------------------------------------------------------------------------
        private void ShowChooseTracksPanel()
        {
            // Songs already placed on any track of this collection are left out of the pick list,
            // matched by Id.
            pickTrackPanel.SetFilter(tracksList.Where(t => t.Song != null)
                                               .Select(t => t.Song.Id.ToString())
                                               .ToList());
            tracksSubPanelController.ChangePanel(CollectionTracksTabController.TabSubPanelCollectionTracksState.PICK_SONGS_PANEL);
        }
        
        //----------------------------------------------------------------------------
        private void UpdateTrackList(bool updateTrackIndex = false)
        {
            // Renumbering rewrites every TrackOrder from its list position. Callers pass true
            // after removing or moving rows.
            if (updateTrackIndex)
            {
                for (int i = 0; i < tracksList.Count; i++)
                    tracksList[i].TrackOrder = (i + 1).ToString();
            }

            // Every change reloads the whole list into the scroll and then notifies
            // OnTracksChanged.
            scroll.Load(tracksList.Cast<ScrollObjectData>().ToList(), false, true);
            OnTracksChanged?.Invoke();
        }

        //----------------------------------------------------------------------------
        private void SetSelectedSong(object selectedContent)
        {
            var content = (Content) selectedContent;
            // Putting a song that is not visible into a published collection needs confirmation
            // first, and ConfirmSelectTrack then runs only from the dialog's confirm callback. In
            // every other case the track is updated immediately.
            if(CurrentCollection.State == CollectionState.Published && !content.visible)
                Commerce.Instance.MessageBox.Show("Warning",
                                                  "Publishing Song",
                                                  "You are trying to add a not published song to an active album.\n If you confirm this song will be automatically published.",
                                                  "Are you sure you want to continue?",
                                                  "Confirm",
                                                  "Cancel",
                                                  true,
                                                  false,
                                                  () => ConfirmSelectTrack(content));
            else
                ConfirmSelectTrack(content);
        }

        //----------------------------------------------------------------------------
        private void ConfirmSelectTrack(Content content)
        {
            // Uses selectedTrack from GoToChooseSongPanel and resets TrackOrder from it before
            // sending. For example, index 2 sends "3".
            var track = tracksList[selectedTrack];
            track.TrackOrder = (selectedTrack + 1).ToString();
            Commerce.Instance.Waiting = true;
            Commerce.Instance.Session.TryUpdateTrack(CurrentCollection.Id.ToString(),
                                                     track.TrackOrder,
                                                     content.Id.ToString(),
                                                     result =>
                                                     {
                                                         Commerce.Instance.Waiting = false;
                                                         if (result == WebResults.TrackResult.Success)
                                                         {
                                                             // The list entry gets both Song and Data, and
                                                             // lastSelectedSong refreshes the visible row without
                                                             // a full reload.
                                                             tracksList[selectedTrack].Song = content;
                                                             tracksList[selectedTrack].Data = content;
                                                             lastSelectedSong.SetContent(content);
                                                             GoToAddTracksTab();
                                                             OnTracksChanged?.Invoke();
                                                             CheckPublishedAlbumMessage();
                                                         }
                                                         else if (result == WebResults.TrackResult.SongNeedToBeApproved)
                                                         {
                                                             // A not-approved result shows a message and logs an
                                                             // error. Nothing changes locally.
                                                             Commerce.Instance.MessageBox.Show("Song not Approved",
                                                                                               "",
                                                                                               "You are trying to add a song that has not been approved yet.");
                                                             Debug.LogError("Not approved songs shouldn't be in the list for user to pick.");
                                                         }
                                                         else
                                                             Commerce.Instance.ShowPopupNetworkProblem();
                                                     });
        }

        //----------------------------------------------------------------------------
        private int TrackNumberToTrackIndex(string trackNumber)
        {
            // Converts 1-based track text to a 0-based index, so "1" gives 0. int.Parse throws on
            // text that is not a number.
            return int.Parse(trackNumber) - 1;
        }

        //----------------------------------------------------------------------------
        private int TrackIndexToTrackNumber(string trackIndex)
        {
            return int.Parse(trackIndex) + 1;
        }

        //----------------------------------------------------------------------------
        private int TrackIndexToTrackNumber(int trackIndex)
        {
            // Converts a 0-based index to a 1-based number, so 0 gives 1.
            return trackIndex + 1;
        }

        //----------------------------------------------------------------------------
        private Collection CurrentCollection => Commerce.Instance.Session.CurrentCollection;
        
        //----------------------------------------------------------------------------
        private void CheckPublishedAlbumMessage()
        {
            // For a published collection, each successful change shows an update message.
            if(CurrentCollection.State == CollectionState.Published)
                Commerce.Instance.MessageBox.Show("Updated Album", "", "Your album is now updated in Dalnodex Stage");
        }
        
    }

}
