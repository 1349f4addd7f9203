/*
 * Scroll row for one collection track. It shows the track number and either an empty layout or the
 * assigned song's name. SetData binds a TrackData row, copies TrackOrder into TrackIndex, hooks
 * the DraggableItem and adopts the row's OnCustomAction as its event. The button handlers then
 * report "set", "delete", "removeSong", "edit" or "beginDrag" to the owning tab. SetContent and
 * ClearData change the shown song without rebinding.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Component_Commerce
{

    public class TrackDataItem : ScrollObject
    {

        /// <summary>
        /// 1-based track number as text, copied from TrackOrder on each SetData. The tab parses it
        /// to find the list index.
        /// </summary>
        public                  string TrackIndex{ get; private set; }
        
        [SerializeField]    private GameObject      emptyLayout;
        [SerializeField]    private GameObject      itemLayout;
        [SerializeField]    private Text            trackNumberLabel;
        [SerializeField]    private Text            trackNameLabel;
        [SerializeField]    private LayoutElement   layoutElement;
        [SerializeField]    private CanvasGroup     backgroundSelection;
        
        private Content        contentData;
        private TrackData      currentTrackdata;
        /// <summary>
        /// Replaced on every SetData, so handlers from an earlier binding never fire for the
        /// current one.
        /// </summary>
        private event Action<string, object> OnCustomEventTriggered;


        //----------------------------------------------------------------------------
        [UsedImplicitly]
        public void ChooseTrackButton()
        {
            OnCustomEventTriggered?.Invoke("set", this);
        }

        //----------------------------------------------------------------------------
        [UsedImplicitly]
        public void DeleteTrack()
        {
            OnCustomEventTriggered?.Invoke("delete", this);
        }

        //----------------------------------------------------------------------------
        [UsedImplicitly]
        public void RemoveSong()
        {
            OnCustomEventTriggered?.Invoke("removeSong", this);
        }

        /// <summary>
        /// The tab treats "edit" the same way as "set".
        /// </summary>
        [UsedImplicitly]
        public void EditTrack()
        {
            OnCustomEventTriggered?.Invoke("edit", this);
        }

        private void BeginDrag(DraggableItem item)
        {
            // The payload is the DraggableItem, not this row.
            OnCustomEventTriggered?.Invoke("beginDrag", item);
        }
        
        //----------------------------------------------------------------------------
        public void SetContent(Content trackdata)
        {
            contentData = trackdata;
            UpdateItemDisplay();
        }
        
        //----------------------------------------------------------------------------
        public override void ClearData()
        {
            base.ClearData();
            // Clears the song only when data has been bound, and switches the display to the empty
            // layout.
            if (currentTrackdata != null)
            {
                SetContent(null);
            }
        }
        
        //----------------------------------------------------------------------------
        public override void SetInteractive(bool value)
        {
            base.SetInteractive(value);
            // blocksRaycasts decides whether the selection background receives pointer input.
            backgroundSelection.blocksRaycasts = value;
        }
        
        private void ToggleBackgroundInteractive(bool value)
        {
            backgroundSelection.interactable = value;
        }
        
        //----------------------------------------------------------------------------
        public override void SetData(ScrollObjectData trackdata)
        {
            base.SetData(trackdata);

            // A direct cast throws for any argument that is not TrackData, so only a null argument
            // reaches the error log below.
            currentTrackdata = (TrackData) trackdata;
            // Drops the previous handler first. If no data is bound, the row ends up with no
            // handler.
            OnCustomEventTriggered = null;

            if (currentTrackdata != null)
            {
                // Re-initializes the sibling DraggableItem on each binding and routes its
                // begin-drag callback through BeginDrag.
                GetComponent<DraggableItem>().Initialize();
                GetComponent<DraggableItem>().OnBeginDragItem = BeginDrag;
                if (currentTrackdata.Data != null)
                    contentData     = (Content) currentTrackdata.Data;

                SetTrackNumber(currentTrackdata.TrackOrder);
                UpdateItemDisplay();
                TrackIndex = currentTrackdata.TrackOrder;
                gameObject.SetActive(true);
                if(currentTrackdata.OnCustomAction != null)
                    OnCustomEventTriggered = currentTrackdata.OnCustomAction;
            }
            else
                Debug.LogError("Couldn't cast ScrollObjectData to TrackData.");

            
        }

        /// <summary>
        /// The tab uses this as each row's ElementHeight, taken from the layout element's preferred
        /// height.
        /// </summary>
        public float GetHeight() {
            return layoutElement.preferredHeight;
        }

        private void SetTrackName(string name) 
        {
            trackNameLabel.text = name;
        }

        private void SetTrackNumber(string number) 
        {
            // Adds a trailing dot to the number, so "3" becomes "3.".
            trackNumberLabel.text = string.Format("{0}.", number);
        }

        private void UpdateItemDisplay() {
            if (contentData != null) {
                SetTrackName(contentData.Name);
            }
            itemLayout.SetActive(contentData != null);
            emptyLayout.SetActive(contentData == null);
            // Forces a canvas layout pass so the switched layouts take effect at once.
            Canvas.ForceUpdateCanvases();
        }
        
    }

}
