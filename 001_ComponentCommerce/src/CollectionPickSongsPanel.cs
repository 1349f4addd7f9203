/*
 * Lists songs the user can add to a collection. It fetches the session's contents, keeps approved
 * non-lesson songs whose IDs are not in the filter, and loads them into a table-backed scroll
 * view. Selecting a row forwards that row's content object through OnSongSelected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Component_MnkPlayer;
using System.Linq;

namespace Component_Commerce
{
    public class CollectionPickSongsPanel : HomeTabSubPanel<CollectionTracksTabController.TabSubPanelCollectionTracksState>
    {

        [SerializeField]
        private TableDataGroup tableDataGroup;

        [SerializeField]
        private StudioScrollController tableScroll;


        //The table adpater references the song with an INDEX while the user props hold the track with an ID
        private List<string> filterSongsId;
        public Action<object> OnSongSelected;

        public override void Initialize()
        {
            base.Initialize();

            tableDataGroup.Initialize();

            filterSongsId = new List<string>();

            // Scroll refresh and row selection are hooked up only for adapters other than the
            // working and published collection types.
            if (tableDataGroup.TableAdapterType != TableAdapterType.WorkingCollection && tableDataGroup.TableAdapterType != TableAdapterType.PublishedCollection)
            {
                tableDataGroup.RequestUpdateScroll = () => { tableScroll.Load(GetScrollDataList(), false, true); };
                tableDataGroup.Selected += SelectedTrack;
            }
        }

        public void SetFilter(List<string> str)
        {
            // Replaces the exclusion list by reference. The new list takes effect on the next
            // refresh, which runs each time the panel is about to show.
            filterSongsId = str;
        }

        private List<ScrollObjectData> GetScrollDataList()
        {
            return tableDataGroup.GetViewElementsList();
        }

        private void SetDataInLists(List<Content> contents)
        {
            tableDataGroup.SetSource(contents.Cast<object>(), false);

            tableScroll.Load(GetScrollDataList(), false, true);
        }

        public override void OnWillShow()
        {
            base.OnWillShow();

            UpdateTableColumns();

            // The scroll is emptied first so stale rows aren't shown while the request is pending.
            tableScroll.Load(new List<ScrollObjectData>(), false, true);

            TryRefreshContents(true);
        }

        private void UpdateTableColumns()
        {
            if (tableDataGroup.TableAdapterType == TableAdapterType.ChooseSongsCollection)
            {
                // Column 2 is shown only to teachers, and only for the song-choosing adapter.
                tableDataGroup.adapter.ToggleColumnVisibility(2, Commerce.Instance.Session.User.IsTeacher);
            }

        }

        private void SelectedTrack(object content)
        {           
            OnSongSelected?.Invoke(content);
        }


        private void TryRefreshContents(bool showError)
        {
            Commerce.Instance.Waiting = true;
            Commerce.Instance.Session.TryUpdateContents((success, listContents) =>
            {
                Commerce.Instance.Waiting = false;
                if (success)
                {
                    SetDataInLists(
                        listContents
                        .Where(song => song.State == ContentState.Approved && !song.IsLesson && !filterSongsId.Contains(song.Id.ToString()))
                        .ToList()
                    );
                }
                else if (showError)
                {
                    // A failed fetch leaves the emptied list in place. The popup appears only when
                    // showError is set.
                    Commerce.Instance.ShowPopupNetworkProblem();
                }
            });
        }
    }
}
