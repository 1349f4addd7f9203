/*
 * Shows a track count in an input field and relays add and remove button clicks as events. The
 * stored count changes only through Initialize, which resets it to zero, or through
 * SetNumberOfTracks. A click raises its event and then rewrites the field from the stored count,
 * so the display changes only if a handler called SetNumberOfTracks during the event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce
{
    public class CollectionTracksController : MonoBehaviour
    {
        [SerializeField] InputField numOftracksInputField = default;
        [SerializeField] Button addNewTrack = default;
        [SerializeField] Button removeTrack = default;

        private int numberOfTracks;
        
        public event Action OnAddNewTrack;
        public event Action OnRemoveTrack;
        
        public void Initialize()
        {
            numberOfTracks = 0;
            // Removing listeners first keeps repeated Initialize calls from stacking duplicate
            // click handlers.
            addNewTrack.onClick.RemoveAllListeners();
            removeTrack.onClick.RemoveAllListeners();

            addNewTrack.onClick.AddListener(OnAddNewTrackClicked);
            removeTrack.onClick.AddListener(OnRemoveTrackClicked);
            UpdateTrackList();
        }

        public void SetNumberOfTracks(int num)
        {
            numberOfTracks = num;
            UpdateTrackList();
        }

        void OnAddNewTrackClicked()
        {
            OnAddNewTrack?.Invoke();
            UpdateTrackList();
        }

        void OnRemoveTrackClicked()
        {
            OnRemoveTrack?.Invoke();
            UpdateTrackList();
        }
        
        private void UpdateTrackList()
        {
            numOftracksInputField.text = numberOfTracks.ToString();
        }
    }
}
