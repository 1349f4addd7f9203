/*
 * Shows a scrollable table of content fetched from the session and passes the user's pick on
 * through OnSongSelected. Initialize must run before Show, because it wires the table's
 * scroll-refresh and selection callbacks. Show activates the panel, empties the list, then asks
 * the session for contents. On success the contents become the table source and the scroll
 * reloads; on failure a network popup appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Component_Commerce
{
    public class CollectionChooseSongPanel : MonoBehaviour
    {
        [SerializeField] TableDataGroup tableDataGroup = default;
        [SerializeField] StudioScrollController tableScroll = default;

        public Action<object> OnSongSelected;

        public void Initialize()
        {
            tableDataGroup.Initialize();

            // With either collection adapter type, no refresh callback or selection handler is
            // attached, so picks never reach OnSongSelected.
            if(tableDataGroup.TableAdapterType != TableAdapterType.WorkingCollection && tableDataGroup.TableAdapterType != TableAdapterType.PublishedCollection)
            {
                tableDataGroup.RequestUpdateScroll = () =>
                   tableScroll.Load(GetScrollDataList());
                
                tableDataGroup.Selected += SelectedTrack;
            }
        }

        List<ScrollObjectData> GetScrollDataList()
        {
            return tableDataGroup.GetViewElementsList();
        }

        void SetDataInLists(List<Content> contents)
        {
            tableDataGroup.SetSource(contents.Cast<object>());
            tableScroll.Load(GetScrollDataList());
        }
        
        public void Show()
        {
            gameObject.SetActive(true);
            // Loading an empty list first clears old rows while the asynchronous fetch is pending.
            tableScroll.Load(new List<ScrollObjectData>());
            TryRefreshContents(true);
        }

        void SelectedTrack(object content)
        {
            OnSongSelected?.Invoke(content);   
        }
        
        void TryRefreshContents(bool showError)
        {           
            // Waiting is set here and cleared in the callback whether the fetch succeeds or not.
            Commerce.Instance.Waiting = true;
            Commerce.Instance.Session.TryUpdateContents((success, listContents) =>
            {
                Commerce.Instance.Waiting = false;
                if(success)
                {
                    SetDataInLists(listContents);
                }
                else if (showError)
                {
                    Commerce.Instance.ShowPopupNetworkProblem();
                }
            });
        }
    }
}
