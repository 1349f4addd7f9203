/*
 * Drives the album edit tab: it switches between the metadata and tracks sub-panels and saves,
 * publishes or deletes the collection held by the session. The metadata tab reports edits through
 * OnFieldChanged, which copies the form into the current collection and sets isDirt.
 * UpdateButtonVisibility then recomputes tab colours and which header buttons are shown or
 * enabled. A null current collection means the album has not been saved yet, so the first save
 * goes through TryAddCollection and stores the result as the current collection; later saves
 * update it. Showing the tab resets dirtiness and loads the current collection into the form, and
 * hiding it clears the form and the session's collection.
 */
using System;
using Component_Commerce;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce
{
    public class CollectionTabController : HomeController.HomeTab<CollectionTabController.TabSubPanelCollectionState>
    {

        public enum TabSubPanelCollectionState
        {
            METADATA_PANEL,
            TRACKS_PANEL
        }

        
        [SerializeField]
        private CollectionMetadataTab metadataTab;
        [SerializeField]
        private CollectionTracksTab tracksTab;

        [SerializeField]
        private Button deleteAlbumButton;

        [SerializeField]
        private GameObject subTabMenu;

        [SerializeField]
        private GameObject headerButtons;
        [SerializeField]
        private Button updateMetadataButton;
        [SerializeField]
        private Button publishAlbumButton;

        [SerializeField]
        private GameObject albumTittleLabel;
        [SerializeField]
        private Button metadataMenuEntryButton;
        [SerializeField]
        private Button tracksMenuEntryButton;

        [SerializeField]
        private Color colorOn, colorOff;

        /// <summary>
        /// Shows SAVE while the collection is new or Working, and UPDATE for any other state.
        /// </summary>
        private Text saveUpdateButtonText;
        private const string BUTTON_LABEL_UPDATE = "UPDATE";
        private const string BUTTON_LABEL_SAVE = "SAVE";

        public override string TabId { get { return "Edit"; } }

        /// <summary>
        /// Read from the session on every access, so a change made through SetCurrentCollection is
        /// seen here at once.
        /// </summary>
        private Collection CurrentCollection { get { return Commerce.Instance.Session.CurrentCollection; } }

        /// <summary>
        /// True after a metadata edit that has not been saved yet. It decides whether the
        /// save/update button is clickable.
        /// </summary>
        public bool isDirt { get; private set; }

        public override void Initialize()
        {
            base.Initialize();

            // The true argument lets the label be found even while it is inactive.
            saveUpdateButtonText = updateMetadataButton.GetComponentInChildren<Text>(true);

            deleteAlbumButton.onClick.RemoveAllListeners();
            publishAlbumButton.onClick.RemoveAllListeners();
            metadataMenuEntryButton.onClick.RemoveAllListeners();
            tracksMenuEntryButton.onClick.RemoveAllListeners();

            deleteAlbumButton.onClick.AddListener(OnDeleteClick);
            updateMetadataButton.onClick.AddListener(OnUpdateButtonClick);
            publishAlbumButton.onClick.AddListener(OnPublishAlbumClick);
            metadataMenuEntryButton.onClick.AddListener(GoToMetadataTab);
            tracksMenuEntryButton.onClick.AddListener(GoToTracksTab);

            // The tracks tab signals when it swaps to song choosing and back, so the sub-tab menu,
            // the title and the header actions are hidden in the meantime.
            tracksTab.OnGoToChooseSongTab += HideButtons;
            tracksTab.OnGoToAddTracksTab += ShowButtons;

            // Starts clean, with the save button disabled until the first edit.
            isDirt = false;
            updateMetadataButton.interactable = false;

            metadataTab.OnFieldChanged += UpdateCollectionData;
            tracksTab.OnTracksChanged += UpdateCollectionTracks;
        }

        private void HideButtons() {
            ToggleButtons(false);
        }

        private void ShowButtons() {
            ToggleButtons(true);
        }

        /// <summary>
        /// Leaves the delete button and headerButtons untouched.
        /// </summary>
        private void ToggleButtons(bool value) {
            subTabMenu.SetActive(value);
            albumTittleLabel.SetActive(value);
            publishAlbumButton.gameObject.SetActive(value);
            updateMetadataButton.gameObject.SetActive(value);
        }

        public override void OnWillShow()
        {
            base.OnWillShow();

            // Dirtiness is cleared before the buttons are refreshed so the save button starts
            // disabled. SetData runs afterwards with notifications suppressed, so loading the form
            // doesn't mark it dirty.
            isDirt = false;
            ChangeSubPanel(TabSubPanelCollectionState.METADATA_PANEL);            

            subTabMenu.SetActive(true);
            headerButtons.SetActive(true);

            UpdateButtonVisibility();

            if (CurrentCollection != null)
            {
                metadataTab.SetData(CurrentCollection);
            }

        }

        /// <summary>
        /// True only for a saved collection (non-zero Id) that has a name.
        /// </summary>
        private bool CheckIfAlbumCanBePublished()
        {
            if (CurrentCollection == null || CurrentCollection.Id == 0)
                return false;

            if (String.IsNullOrEmpty(CurrentCollection.Name))
                return false;

            return true;
        }

        public override void OnDidHide()
        {
            base.OnDidHide();

            // Leaving the tab discards both the form contents and the session's current
            // collection, and disables the save button again.
            metadataTab.ClearFields();
            Commerce.Instance.Session.SetCurrentCollection(null);
            isDirt = false;
            updateMetadataButton.interactable = false;
        }
        /// <summary>
        /// Runs on every metadata edit. An existing collection is updated in place at once, while a
        /// new album is only marked dirty and is built from the form at save time.
        /// </summary>
        private void UpdateCollectionData()
        {
            if (CurrentCollection != null)
            {
                metadataTab.UpdateCollection(CurrentCollection);
            }

            isDirt = true;
            UpdateButtonVisibility();
        }
        /// <summary>
        /// Track changes refresh the buttons but do not set isDirt.
        /// </summary>
        private void UpdateCollectionTracks()
        {
            UpdateButtonVisibility();
        }
        
        /// <summary>
        /// After a successful save and the user's Ok, a Published album leaves for the Contents
        /// tab; a Working album stays open.
        /// </summary>
        private void OnUpdateButtonClick() {
            SaveOrUpdateCollection(()=> {
                if (CurrentCollection.State == CollectionState.Published)
                {
                    Commerce.Instance.Session.SetCurrentCollection(null);
                    Commerce.Instance.HomeController.ChangeTabIgnoreSave("Contents");
                }
            });
        }

        /// <summary>
        /// The "Album Saved" box and onEndUpdate run only when the save succeeds, because
        /// SendRequestAddUpdateAlbumMetadata calls its callback only on Success. onEndUpdate then
        /// waits for the user to press Ok.
        /// </summary>
        public void SaveOrUpdateCollection(Action onEndUpdate)
        {
            Action yesAction = () => {
                Commerce.Instance.MessageBox.Show("Album Saved", "", 
                    "Your album has been saved.", 
                    "", "Ok", "", true, false, () => {
                        onEndUpdate?.Invoke();
                    }
                );
            };

            SendRequestAddUpdateAlbumMetadata(yesAction);
        }

        /// <summary>
        /// An unsaved album (no collection or Id 0) is never sent. A missing name or artists field
        /// gets the required-fields message, and any other case gets the no-tracks message.
        /// </summary>
        private void OnPublishAlbumClick()
        {
            if (CurrentCollection == null || CurrentCollection.Id == 0)
            {
                if (String.IsNullOrEmpty(metadataTab.GetDataAsCollection().Name) || String.IsNullOrEmpty(metadataTab.GetDataAsCollection().CollectionArtists))
                {
                    Commerce.Instance.MessageBox.Show("Error Publishing Album", "",
                        "Fill all required fields before publishing an album.",
                        "", "Ok", "", true, false, null
                    );
                    return;
                }
                Commerce.Instance.MessageBox.Show("Error Publishing Album", "",
                    "You cannot publish an album without tracks.",
                    "", "Ok", "", true, false, null
                );
                return;
            }

            // On confirmation the metadata is saved first, and publishing starts only if that save
            // succeeds, so the latest form contents are stored before publishing.
            Action yesAction = () =>
            {
                Commerce.Instance.Waiting = true;
                SendRequestAddUpdateAlbumMetadata(() =>
                {
                    Commerce.Instance.Session.TryPublishCollection(CurrentCollection.Id.ToString(), (result) =>
                    {
                        Commerce.Instance.Waiting = false;
                        // Success shows a confirmation and, once acknowledged, clears the
                        // session's collection and opens the Contents tab. Each known failure gets
                        // its own message, and any other result gets the network popup.
                        if (result == WebResults.AlbumPublish.Success)
                        {
                            Commerce.Instance.MessageBox.Show("Album Published", CurrentCollection.Name,
                                "Your album was published successfully.",
                                "", "Ok", "", true, false, () => {
                                    Commerce.Instance.Session.SetCurrentCollection(null);
                                    Commerce.Instance.HomeController.ChangeTabIgnoreSave("Contents");
                                }
                            );
                        }
                        else if (result == WebResults.AlbumPublish.ThisAlbumHasMissingSongs)
                        {
                            Commerce.Instance.MessageBox.Show("Error Publishing Album", "",
                                  "You cannot publish an album with missing songs.",
                                  "", "Ok", "", true, false, null
                              );
                            return;
                        }
                        else if (result == WebResults.AlbumPublish.YouCantPublishWithoutTracks)
                        {
                            Commerce.Instance.MessageBox.Show("Error Publishing Album", "",
                                "You cannot publish an album without tracks.",
                                "", "Ok", "", true, false, null
                            );
                        }
                        else if (result == WebResults.AlbumPublish.ThisAlbumIsAlreadyPublished)
                        {
                            Commerce.Instance.MessageBox.Show("Error Publishing Album", "",
                                "This album is already published.",
                                "", "Ok", "", true, false, null
                            );
                        }
                        else
                        {
                            Commerce.Instance.ShowPopupNetworkProblem();
                        }
                    });
                });
            };

            // Nothing is sent until the user confirms; Cancel passes no action.
            Commerce.Instance.MessageBox.Show(StringTable.PublishCollectionTitle, CurrentCollection.Name,
                StringTable.PublishCollectionMessage, "", "Publish", "Cancel",
                true, false, yesAction, null);
        }
        
        /// <summary>
        /// Needs a current collection, which holds in normal use because UpdateButtonVisibility
        /// shows the delete button only when one exists and is Working. On success the session's
        /// collection is dropped and the Contents tab opens; on failure an error box is shown.
        /// </summary>
        private void OnDeleteClick(){
            Action yesAction = () =>
            {
                Commerce.Instance.Waiting = true;
                Commerce.Instance.Session.TryDeleteCollection(CurrentCollection.Id.ToString(), (result) =>
                {
                    Commerce.Instance.Waiting = false;
                    if (result)
                    {
                        Commerce.Instance.Session.SetCurrentCollection(null);
                        Commerce.Instance.HomeController.ChangeTabIgnoreSave("Contents");
                    }
                    else{
                        Commerce.Instance.MessageBox.Show("Error Deleting Album", "",
                                "An error ocurred while trying to delete the album.",
                                "", "Ok", "", true, false, null
                        );
                    }
                });
            };

            Commerce.Instance.MessageBox.Show("Deleting Album", "", "Are you sure you want to delete this album?",
                "", "Yes", "No", true, false, yesAction, null);
        }

        /// <summary>
        /// Tracks need a saved album, so a new album is saved first and the tracks panel opens only
        /// after the add succeeds. An existing album switches directly unless the tracks panel is
        /// already showing.
        /// </summary>
        private void GoToTracksTab()
        {
            if (CurrentCollection == null)
            {
                SendRequestAddUpdateAlbumMetadata(() => {
                    ChangeSubPanel(TabSubPanelCollectionState.TRACKS_PANEL);
                    UpdateButtonVisibility();
                });
            }
            else
            {
                if (currentSubPanel != TabSubPanelCollectionState.TRACKS_PANEL)
                {
                    ChangeSubPanel(TabSubPanelCollectionState.TRACKS_PANEL);
                    UpdateButtonVisibility();
                }
            }
            
        }

        private void GoToMetadataTab()
        {
            ChangeSubPanel(TabSubPanelCollectionState.METADATA_PANEL);
            UpdateButtonVisibility();
        }

        /// <summary>
        /// The active sub-tab's label gets colorOff and the other gets colorOn; for example, on the
        /// tracks panel the tracks label is colorOff and the metadata label colorOn. With a
        /// collection, publish and delete show only while it is Working, and the save button shows
        /// only on the metadata panel. Without one, publish and delete are hidden.
        /// </summary>
        private void UpdateButtonVisibility() {
            //color sub tab indicator
            metadataMenuEntryButton.GetComponentInChildren<Text>(true).color = currentSubPanel == TabSubPanelCollectionState.METADATA_PANEL ? colorOff: colorOn;
            tracksMenuEntryButton.GetComponentInChildren<Text>(true).color = currentSubPanel == TabSubPanelCollectionState.TRACKS_PANEL ? colorOff : colorOn;

            if (CurrentCollection != null)
            {
                tracksMenuEntryButton.interactable = true;
                publishAlbumButton.gameObject.SetActive(CurrentCollection.State == CollectionState.Working);
                deleteAlbumButton.gameObject.SetActive(CurrentCollection.State == CollectionState.Working);
                updateMetadataButton.gameObject.SetActive(GetCurrentSubPanel() == TabSubPanelCollectionState.METADATA_PANEL);
                saveUpdateButtonText.text = CurrentCollection.State == CollectionState.Working ? BUTTON_LABEL_SAVE : BUTTON_LABEL_UPDATE;
            }
            else
            {
                publishAlbumButton.gameObject.SetActive(false);
                deleteAlbumButton.gameObject.SetActive(false);
                saveUpdateButtonText.text = BUTTON_LABEL_SAVE;
            }

            // The enabled state follows isDirt, whatever the button's visibility.
            updateMetadataButton.interactable = isDirt;
        }

        /// <summary>
        /// Both paths send the form, not CurrentCollection. An existing album has its Id copied and
        /// is updated. A new album is added; on success the returned ID is parsed as an int and the
        /// form copy becomes the session's current collection, so later saves take the update path.
        /// </summary>
        private void SendRequestAddUpdateAlbumMetadata(Action endUpdate = null)
        {
            Commerce.Instance.Waiting = true;

            Collection metadata = metadataTab.GetDataAsCollection();
            if (CurrentCollection != null)
            {
                metadata.Id = CurrentCollection.Id;

                Commerce.Instance.Session.TryUpdateCollection(metadata.ToParameters(), (id, results) =>
                {
                    // The update callback's id argument is not used. Messages and clearing Waiting
                    // are handled by AddUpdateAlbumResultCallback.
                    AddUpdateAlbumResultCallback("", results);
                    // isDirt is cleared only when a callback was passed, so a save with no
                    // endUpdate leaves the save button enabled.
                    if (results == WebResults.AlbumAdd.Success && endUpdate != null)
                    {
                        isDirt = false;
                        endUpdate?.Invoke();
                    }
                    UpdateButtonVisibility();
                });
            }
            else
            {
                Commerce.Instance.Session.TryAddCollection(metadata.ToParameters(), (savedAlbumId, results) =>
                {
                    // Waiting is cleared here and again in AddUpdateAlbumResultCallback, which
                    // runs on both branches.
                    Commerce.Instance.Waiting = false;
                    if (results == WebResults.AlbumAdd.Success)
                    {
                        metadata.Id = int.Parse(savedAlbumId);
                        Commerce.Instance.Session.SetCurrentCollection(metadata);
                        AddUpdateAlbumResultCallback(savedAlbumId, results);
                        if (results == WebResults.AlbumAdd.Success && endUpdate != null)
                        {
                            isDirt = false;
                            endUpdate?.Invoke();
                        }
                        UpdateButtonVisibility();
                    }
                    else {
                        AddUpdateAlbumResultCallback("", results);
                    }
                });
            }
        }

        /// <summary>
        /// Clears Waiting, shows a message for each known failure, and returns true only for
        /// Success. An unlisted result returns false without a message.
        /// </summary>
        private bool AddUpdateAlbumResultCallback(string albumId, WebResults.AlbumAdd results)
        {
            Commerce.Instance.Waiting = false;
            switch (results)
            {
                case WebResults.AlbumAdd.AlbumNameEmpty:
                    Commerce.Instance.MessageBox.Show(
                        "Error",
                        "",
                        "Album name is empty.",
                        "",
                        "Ok",
                        "",
                        true, false, null);
                    return false;
                case WebResults.AlbumAdd.GenreEmpty:
                    Commerce.Instance.MessageBox.Show(
                        "Error",
                        "",
                        "Genre is empty.",
                        "",
                        "Ok",
                        "",
                        true, false, null);
                    return false;
                case WebResults.AlbumAdd.ProducerIdEmpty:
                    Commerce.Instance.MessageBox.Show(
                        "Error",
                        "",
                        "Producer name is empty.",
                        "",
                        "Ok",
                        "",
                        true, false, null);
                    return false;
                case WebResults.AlbumAdd.PriceInvalid:
                    Commerce.Instance.MessageBox.Show(
                        "Error",
                        "",
                        "Price is invalid.",
                        "",
                        "Ok",
                        "",
                        true, false, null);
                    return false;
                case WebResults.AlbumAdd.InvalidCopyright:
                    Commerce.Instance.MessageBox.Show(
                        "Error",
                        "",
                        "Album is copyrighted.",
                        "",
                        "Ok",
                        "",
                        true, false, null);
                    return false;
                case WebResults.AlbumAdd.NetworkProblem:
                    Commerce.Instance.ShowPopupNetworkProblem();
                    return false;
                case WebResults.AlbumAdd.Success:
                    return true;
            }

            return false;
        }
    }
}
