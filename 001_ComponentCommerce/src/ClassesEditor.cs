/*
 * Provides the Unity editor panel for one node of a Class, Module, Topic and Lesson tree.
 * UpdateEditorToNewNode removes the old UI listeners, fills the fields from the node and its
 * owning class node, then binds the UI events to a ClassesEditorFieldsHandler that applies each
 * edit. InjectDependencies has to run before any node is shown, because it creates that handler
 * and supplies the services. AddLessons runs a callback chain through two shared queues: each
 * picked MIDI file becomes a song package and a new lesson, then the lessons are saved one by one
 * and the tree is downloaded again. The other button handlers delete the node, upload or clear
 * artwork, duplicate the class structure and open the lesson's song for editing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Component_Commerce.Backstage;
using UnityEngine.UI;
using Component_MnkEditor;
using System.IO;
using Calrero.Data;
using Component_Zip;
using JetBrains.Annotations;
using static Component_MnkEditor.MnkEditorFileDialog;

namespace Component_Commerce
{
    /// <summary>
    /// The serialized references are set in the Unity inspector. The panel is shown by
    /// UpdateEditorToNewNode, hidden by HideEditor, and IsOpened reports whether its GameObject is
    /// active.
    /// </summary>
    public class ClassesEditor : MonoBehaviour
    {
        #region Fields
        [SerializeField]
        Text groupNameText;
        [SerializeField]
        InputField videoURLText;
        [SerializeField]
        Dropdown preRequiredDropdown;
        [SerializeField]
        Dropdown difficultyDropdown;
        [SerializeField]
        GameObject pickSongAutocompleteGroup;
        /// <summary>
        /// Autocomplete used to pick a lesson's song. It is filled with the cached user song names,
        /// and its selection handler is attached only for Lesson nodes.
        /// </summary>
        [SerializeField]
        AutocompleteData pickSongAutocomplete;

        /// <summary>
        /// Shown only while a Topic node is being edited, so lessons imported through AddLessons
        /// are created under a topic.
        /// </summary>
        [SerializeField]
        GameObject addLessonsButtonGameObject;
        [SerializeField]
        GameObject editLessonGameObject;

        [SerializeField]
        GameObject duplicateClassStructure;

        [SerializeField]
        Button deleteButton;
        [SerializeField]
        Text deleteButtonText;

       

        /// <summary>
        ///  General Editor 
        /// </summary>
        [SerializeField]
        private InputField nameInputfield;
        [SerializeField]
        private InputField descriptionInputfield;
        [SerializeField]
        private Text orderText;
        [SerializeField]
        private RawImage artworkImage;
        [SerializeField]
        private GameObject emptyArtworkGameObject;
        /// <summary>
        /// Stands in for the class artwork when the class has no cover. It is also the fallback
        /// cover for song packages when classArtwork is null.
        /// </summary>
        [SerializeField]
        private Texture2D defaultThumbnail;

        [SerializeField]
        private InputField orderField;
        [SerializeField]
        private Toggle isPublicField;
        [SerializeField]
        private Toggle isActiveField;
        [SerializeField]
        private ProducerEditor producerEditor;
        /// <summary>
        /// Container of the general fields. It is hidden while the producer editor is open and
        /// shown again by CloseProducerEditor and by InitializeClass.
        /// </summary>
        [SerializeField]
        private GameObject defaultParent;

        // Artwork Field;

        private Texture2D classArtwork;
        /// <summary>
        /// Base64 JPG text of the last uploaded image, passed to OnArtworkChanged. It is reset to
        /// empty on every node change.
        /// </summary>
        private string uploadPhoto;
        public TreeObject currentNode { get; private set; }
        /// <summary>
        /// Class ancestor of currentNode, found by walking one parent link per level below the
        /// class.
        /// </summary>
        public TreeObject currentClassNode { get; private set; }

        #region Services - Dependency Injection
        /// <summary>
        /// Looks up an existing song by name and director. On success it stores a local package and
        /// submits it. On failure it moves straight to the next queued file, so a single failed
        /// lookup does not stop the import chain.
        /// </summary>
        void CreateSongPackage(string songName, string songDirector, string songPath,  Texture2D artwork)
        {
            songApiHelper.GetSong(songName, songDirector, true, new Action<bool,Content> ((bool success, Content content) =>
            {
                if (success)
                {
                    SaveSongPackageInMachine(songPath,  content, artwork);
                    SubmitSongPackage(content);
                }
                else
                {
                    ConvertNextLessonInQueue(); return;
                }
            }));

        }

     

        /// <summary>
        /// Used by ConvertNextLessonInQueue with the id returned by RequestNewSong. It follows the
        /// same success and failure paths as CreateSongPackage, so the queue keeps moving either
        /// way.
        /// </summary>
        void CreateSongPackageWithSongID(string songID, string songPath,  Texture2D artwork)
        {
            Debug.Log("Create Song Packgae with Song ID " + songID + " path " + songPath);
            songApiHelper.GetSongWithID(songID, new Action<bool, Content>((bool success, Content content) =>
                {
                    if (success)
                    {
                        SaveSongPackageInMachine(songPath, content, artwork);
                        SubmitSongPackage(content);
                    }
                    else
                    {
                        ConvertNextLessonInQueue(); return;
                    }
            }));

        }

        /// <summary>
        /// Builds the package metadata from the content's table data. It reads the MIDI bytes from
        /// songPath and writes the zip to the path that songApiHelper derives from the content. The
        /// artwork argument only decides which log line is written; the cover comes from
        /// classArtwork.
        /// </summary>
        void SaveSongPackageInMachine(string songPath, Content content, Texture2D artwork)
        {
            SongPackage package = SongPackage.Create();
            package.InitializeSongPackageMetaData(content.ContentTableData);

            if (artwork != null)
            {
                Debug.Log("art work is not null "+ artwork);
            }
            else
            {
                Debug.Log("art work is null ");
            }

            package.CoverBytes = TextureResizer.ResizeData((classArtwork != null ? classArtwork : defaultThumbnail).EncodeToJPG(), 256, 256, 95);
            package.MidiBytes = File.ReadAllBytes(songPath);
            package.Save(new ZipWriter(songApiHelper.GetSongPackagePath(content)));
        }

        /// <summary>
        /// On backend success it creates a lesson under currentNode and queues it for saving, then
        /// continues the chain. ConvertNextLessonInQueue is also passed as the failure callback, so
        /// a failed submit skips that file instead of halting the import.
        /// </summary>
        void SubmitSongPackage(Content content)
        {
            songApiHelper.SubmitSongPackageToBackend(content, (resultContent) =>
            {
                
                // The cast requires the node created for currentNode to be a LessonData; any other
                // type throws InvalidCastException.
                LessonData lessonData = (LessonData)classController.CreateEmptyNodeBasedOnParent(currentNode);
                // The lesson is added to its parent's child list locally before it is sent to the
                // server in SaveNextLessonsNodesInQueue.
                lessonData.parent.childList.Add(lessonData);
                lessonData.title = content.Name;
                lessonData.description = "Description of " + content.Name;
                // Links the lesson to the song id that the backend returned, not to the id that
                // was requested.
                lessonData.song_id = resultContent.Id;
                lessonData.flg_active = true;
                convertedLessonsToSaveQueue.Enqueue(lessonData);
                ConvertNextLessonInQueue();

            },ConvertNextLessonInQueue);
        }
        /// <summary>
        /// Paths of MIDI files still waiting to be converted, consumed one at a time by
        /// ConvertNextLessonInQueue. Both queues are cleared at the start of AddLessons.
        /// </summary>
        Queue<string> filesToConvertToLessonsQueue = new Queue<string>();
        /// <summary>
        /// Lessons already built from converted files, waiting to be sent to the server in order.
        /// </summary>
        Queue<LessonData> convertedLessonsToSaveQueue = new Queue<LessonData>();

        ITreeEditor treeEditor;
        IClassesRequestManager requestManager;
        ITreeClassController classController;
        ICachedUserSongsProvider cachedUserSongsProvider;
        ISongApiHelper songApiHelper;
        /// <summary>
        /// Created in InjectDependencies. It writes field edits into its CurrentEditingTreeObject.
        /// </summary>
        ClassesEditorFieldsHandler editorFields;
        const string PLACEHOLDER_ARTWORK_PATH = "/Component_Commerce/Textures/ui/logo256.png";

        /// <summary>
        /// Must be called before UpdateEditorToNewNode or ClearFieldsAndListeners, since both use
        /// editorFields. Calling it again replaces editorFields with a new handler.
        /// </summary>
        public void InjectDependencies(ISongApiHelper songApiHelper, ITreeEditor treeEditor, IClassesRequestManager requestManager, ITreeClassController classController, ICachedUserSongsProvider cachedUserSongsProvider)
        {
            this.cachedUserSongsProvider = cachedUserSongsProvider;
            this.classController = classController;
            this.treeEditor = treeEditor;
            this.songApiHelper = songApiHelper;
            this.requestManager = requestManager;
            editorFields = new ClassesEditorFieldsHandler(this.requestManager,this.classController);

        }
        #endregion

        #endregion
        /// <summary>
        /// Listeners are removed first so that filling the fields cannot fire the previous node's
        /// handlers, and they are attached last in StartEditorFieldsAndEvents. A node type outside
        /// the four cases keeps the previous currentClassNode.
        /// </summary>
        public void UpdateEditorToNewNode(TreeObject treeObject)
        {
            ClearFieldsAndListeners();
            this.gameObject.SetActive(true);
            currentNode = treeObject;
            InitializeGeneralFields();
            // Depth decides how far up the tree the class is found. For a Lesson, Topic to Module
            // to Class takes three parent links; a Module needs one.
            switch (currentNode.nodeType)
            {
                case ClassNodeType.Class:
                    currentClassNode = currentNode;
                    InitializeClass();
                    break;
                case ClassNodeType.Module:
                    currentClassNode = currentNode.parent;
                    InitializeClass(currentClassNode);
                    InitializeClassChildNode();
                    break;
                case ClassNodeType.Topic:
                    currentClassNode = currentNode.parent.parent;
                    InitializeClass(currentClassNode);
                    addLessonsButtonGameObject?.SetActive(true);
                    InitializeClassChildNode();
                    break;
                // Lessons do not call InitializeClass, so their artwork stays cleared by
                // ClearFieldsAndListeners. InitializeLesson reloads difficulty and prerequisites
                // after InitializeClassChildNode has set them.
                case ClassNodeType.Lesson:
                    currentClassNode = currentNode.parent.parent.parent;
                    InitializeClassChildNode();
                    InitializeLesson();
                    break;
            }

            // Runs after every field has been filled, so only user edits reach the handlers.
            StartEditorFieldsAndEvents();
        }

        /// <summary>
        /// Points the handler at currentNode. Name, video URL, description, order and active are
        /// bound for every node type. The public toggle is bound only for classes, and the song
        /// picker only for lessons.
        /// </summary>
        private void StartEditorFieldsAndEvents()
        {
            editorFields.CurrentEditingTreeObject = currentNode;

            nameInputfield.onEndEdit.AddListener(editorFields.OnGroupNameChanged);
            videoURLText.onEndEdit.AddListener(editorFields.OnVideoURLChanged);
            descriptionInputfield.onEndEdit.AddListener(editorFields.OnDescriptionChanged);
            orderField.onEndEdit.AddListener(editorFields.OnOrderChanged);
            isActiveField.onValueChanged.AddListener(editorFields.OnActiveChanged);
            switch (currentNode.nodeType)
            {
                case ClassNodeType.Class:
                    isPublicField.onValueChanged.AddListener(editorFields.OnPublicChanged);
                    break;
                case ClassNodeType.Lesson:
                    pickSongAutocomplete.OnEndSelection += (string value) =>
                    {
                        Content content = null;
                        // An empty selection sets the song id to 0, turns the active toggle off
                        // and locks it, and hides the edit button.
                        if (string.IsNullOrEmpty(value))
                        {
                            editorFields.OnPickSongValueChanged(0);
                            UnlockSetActiveLessonField(false);
                            editLessonGameObject?.SetActive(false);
                        }
                        else
                        {
                            // Matches the first cached song whose Name equals the text exactly. If
                            // none matches, the stored song id is left as it was, but the toggle
                            // is locked off and the edit button is hidden.
                            content = cachedUserSongsProvider.CachedUserSongs.Find((s) => s.Name.Equals(value));
                            bool active = content != null;
                            if (active)
                                editorFields.OnPickSongValueChanged(content.Id);
                            editLessonGameObject?.SetActive(active);
                            UnlockSetActiveLessonField(active);
                        }
                    };
                    break;
            }

        }

        private void InitializeGeneralFields()
        {
            nameInputfield.text = currentNode.title;
            // The labels are built from the enum name: a Module gives "Module Name" and "DELETE
            // MODULE".
            groupNameText.text = string.Format("{0} Name", currentNode.nodeType);
            orderField.text = currentNode.num_order.ToString();
            videoURLText.text = currentNode.videoURL;
            isActiveField.isOn = currentNode.flg_active;
            isActiveField.interactable = true;
            descriptionInputfield.text = currentNode.description;
            deleteButton.interactable = true;
            deleteButtonText.text = string.Format("DELETE {0}", currentNode.nodeType).ToUpper();
        }

        /// <summary>
        /// Rewrites the order field from currentNode.num_order. OnOrderChanged is removed around
        /// the write and added back afterwards, so it stays registered exactly once.
        /// </summary>
        public void UpdateCurrentFieldOrder()
        {
            orderField.onEndEdit.RemoveListener(editorFields.OnOrderChanged);
            orderField.text = currentNode.num_order.ToString();
            orderField.onEndEdit.AddListener(editorFields.OnOrderChanged);
        }

        /// <summary>
        /// Sets up a Class node: the order label shows the total class count, the public toggle is
        /// loaded and the cover is loaded. The default field container is shown again and the
        /// producer editor is closed.
        /// </summary>
        private void InitializeClass()
        {
            ClassData classData = (ClassData)currentNode;
            orderText.text = string.Format("Out of {0}", classController.totalClasses);
            isPublicField.isOn = classData.flg_public;
            if (!string.IsNullOrEmpty(classData.cover_img))
            {
                artworkImage.gameObject.SetActive(true);
                // A cover containing "http:" or "https:" is fetched asynchronously and classArtwork is set
                // only when the download returns. Any other non-empty value is read as a base64
                // encoded image.
                if (classData.cover_img.Contains("http:") || classData.cover_img.Contains("https:"))
                {
                    Commerce.Instance.Session.TryDownloadImage(classData.cover_img, new Action<bool, Texture2D>(
                        (bool success, Texture2D artwork) =>
                        {
                            artworkImage.texture = artwork;
                            classArtwork = artworkImage.texture as Texture2D;
                        }
                        ));
                }
                else
                {
                    artworkImage.texture = CreateArtworkFromBytes(Base64StringToBytes(classData.cover_img));
                }
            }
            else
            {
                // With no cover, song packages made from this class use the default thumbnail.
                classArtwork = defaultThumbnail;
                artworkImage.gameObject.SetActive(false);
            }
            defaultParent.SetActive(true);
            producerEditor.HideEditor();
        }


        /// <summary>
        /// Loads only the artwork of an ancestor class, for Module and Topic nodes. Unlike the
        /// parameterless overload, it also stores a base64 cover in classArtwork.
        /// </summary>
        private void InitializeClass(TreeObject classNode)
        {
            ClassData classData = (ClassData)classNode;
            Debug.Log("Initialize Class Node " + classData.cover_img);
            if (!string.IsNullOrEmpty(classData.cover_img))
            {
                artworkImage.gameObject.SetActive(true);
                if (classData.cover_img.Contains("http:") || classData.cover_img.Contains("https:"))
                {
                    Commerce.Instance.Session.TryDownloadImage(classData.cover_img, new Action<bool, Texture2D>(
                        (bool success, Texture2D artwork) =>
                        {
                            artworkImage.texture = artwork;
                            classArtwork = artworkImage.texture as Texture2D;
                        }
                        ));
                }
                else
                {
                    artworkImage.texture = CreateArtworkFromBytes(Base64StringToBytes(classData.cover_img));
                    classArtwork = artworkImage.texture as Texture2D;
                }
            }
            else
            {
                classArtwork = defaultThumbnail;
                artworkImage.gameObject.SetActive(false);
            }
        }



        /// <summary>
        /// The order label counts all siblings, the node included: a topic in a module with 4
        /// topics shows "Out of 4".
        /// </summary>
        private void InitializeClassChildNode()
        {
            orderText.text = string.Format("Out of {0}", currentNode.parent.childList.Count);
            InitializeDificulty();
            InitializeRequiredDropdowns();
        }

        private void InitializeDificulty()
        {
            // The listener is added after the value is set, so assigning the stored difficulty
            // does not pass through OnDifficultyChanged.
            difficultyDropdown.value = currentNode.difficulty;
            difficultyDropdown.onValueChanged.AddListener(editorFields.OnDifficultyChanged);
        }
        /// <summary>
        /// The active toggle can be used only when a song is assigned (song_id &gt; 0). Without a
        /// song it is shown off, whatever flg_active holds.
        /// </summary>
        private void InitializeLesson()
        {
            LessonData lessonData = (LessonData)currentNode;
            pickSongAutocompleteGroup.SetActive(true);
            editLessonGameObject?.SetActive(lessonData.song_id > 0);
            videoURLText.text = lessonData.videoURL;
            isActiveField.interactable = lessonData.song_id > 0;
            isActiveField.isOn = lessonData.song_id > 0 ? lessonData.flg_active : false;
            descriptionInputfield.text = lessonData.description;
            orderField.text = lessonData.num_order.ToString();
            InitializeDificulty();
            InitializeRequiredDropdowns();
            InitializeLessonSongsDropdown();
        }
        /// <summary>
        /// Option 0 means no prerequisite; the other options are the sibling titles in child order,
        /// leaving out the current node. Setting Dropdown.value fires onValueChanged, so the
        /// handler is removed before the value is set and added again after.
        /// </summary>
        private void InitializeRequiredDropdowns()
        {
            preRequiredDropdown.onValueChanged.RemoveListener(HandleRequiredDropDownValueChanged);
            preRequiredDropdown.ClearOptions();
            preRequiredDropdown.AddOptions(new List<string>() { "No Required " + currentNode.nodeType.ToString() });
            // Example: for siblings A, B and C with B current, the options become "No Required
            // Lesson", "A" and "C".
            preRequiredDropdown.AddOptions(currentNode.parent.childList.Where((n) => n.id != currentNode.id).Select((s) => s.title).ToList());

            preRequiredDropdown.interactable = currentNode.parent.childList.Count > 1;
            preRequiredDropdown.captionText.color = preRequiredDropdown.interactable ? preRequiredDropdown.colors.normalColor : preRequiredDropdown.colors.disabledColor;
            int preRequiredOptionsIndex = 0;
            // The prerequisite is looked up by id, then matched back to the first option with that
            // title. If B's prerequisite is C's id, the value becomes 2.
            TreeObject preRequiredNode = currentNode.parent.childList.FirstOrDefault((s) => s.id == currentNode.preRequiredId);
            if (preRequiredNode != null)
                preRequiredOptionsIndex = preRequiredDropdown.options.FindIndex((i) => i.text.Equals(preRequiredNode.title));
            preRequiredDropdown.value = preRequiredOptionsIndex;
            preRequiredDropdown.onValueChanged.AddListener(HandleRequiredDropDownValueChanged);
        }

        /// <summary>
        /// The autocomplete list is sorted by name, but the current song is looked up by id in the
        /// unsorted cache list. A song_id of 0 shows empty text; an id missing from the cache gives
        /// index -1, and the value is not set.
        /// </summary>
        private void InitializeLessonSongsDropdown()
        {
            int songIndex = 0;
            var lessonData = (LessonData)currentNode;
            List<string> songNames = cachedUserSongsProvider.CachedUserSongs.OrderBy(song => song.Name).Select((song) => song.Name).ToList();
            pickSongAutocomplete.SetData(songNames);
            var songID = lessonData.song_id;
            if (songID != 0) songIndex = cachedUserSongsProvider.CachedUserSongs.FindIndex((s) => s.Id == songID);

            if (songIndex >= 0 && songIndex <= cachedUserSongsProvider.CachedUserSongs.Count)
            {
                pickSongAutocomplete.SetValue(songID > 0 ? cachedUserSongsProvider.CachedUserSongs[songIndex].Name : string.Empty);
            }
        }

        /// <summary>
        /// Maps the chosen option's text back to a sibling id by title. The id is reset to "0"
        /// first, so the "No Required" option stores "0". The loop has no break, so with duplicate
        /// titles the last matching sibling wins.
        /// </summary>
        private void HandleRequiredDropDownValueChanged(int value)
        {
            string preRequireLessonTitle = preRequiredDropdown.options[value].text;
            currentNode.preRequiredId = "0";
            for (int i = 0; i < currentNode.parent.childList.Count; i++)
            {
                if (currentNode.parent.childList[i].title == preRequiredDropdown.options[value].text)
                {
                    currentNode.preRequiredId = currentNode.parent.childList[i].id;
                }
            }

            editorFields.OnPreRequiredIdChanged(currentNode.preRequiredId);
        }

        /// <summary>
        /// Clears the UI and every listener, so handlers do not pile up from node to node.
        /// Difficulty is reset to 0 only after its listeners are removed. DeleteArtwork also nulls
        /// classArtwork.
        /// </summary>
        private void ClearFieldsAndListeners()
        {
            nameInputfield.text = string.Empty;
            descriptionInputfield.text = string.Empty;
            groupNameText.text = string.Empty;
            videoURLText.text = string.Empty;
            orderField.text = "0";
            uploadPhoto = "";
            preRequiredDropdown.ClearOptions();
            pickSongAutocomplete.ClearData();
            pickSongAutocompleteGroup.SetActive(false);
            addLessonsButtonGameObject?.SetActive(false);
            editLessonGameObject?.SetActive(false);

            
            nameInputfield.onEndEdit.RemoveAllListeners();
            descriptionInputfield.onEndEdit.RemoveAllListeners();
            orderField.onEndEdit.RemoveAllListeners();
            isActiveField.onValueChanged.RemoveAllListeners();
            videoURLText.onEndEdit.RemoveAllListeners();
            pickSongAutocomplete.RemoveAllListeners();
            difficultyDropdown.onValueChanged.RemoveAllListeners();
            difficultyDropdown.value=0;
            preRequiredDropdown.onValueChanged.RemoveAllListeners();
            isPublicField.onValueChanged.RemoveAllListeners();
            DeleteArtwork();
        
        }

        public void HideEditor()
        {
            gameObject.SetActive(false);
        }

        public bool IsOpened() { return gameObject.activeSelf; }
        /// <summary>
        /// Converts one file per call. The callbacks of the later steps call back into this method,
        /// which makes it the loop of the import. When the file queue is empty, it moves on to
        /// saving the lessons.
        /// </summary>
        void ConvertNextLessonInQueue()
        {
            if (filesToConvertToLessonsQueue.Count > 0)
            {
                var lessonPath = filesToConvertToLessonsQueue.Dequeue();
                // The lesson title is the file name without its extension: ".../Etude 1.mid"
                // becomes "Etude 1".
                var lessonTitle = Path.GetFileNameWithoutExtension(lessonPath);
                Debug.Log("Classes Editor Convert Next Lesson  " + lessonTitle + " lesson path " + lessonPath + " class art work " + classArtwork);
                string director = Commerce.Instance.Session.UserFirstName;
                // The success flag of RequestNewSong is not checked; the returned songId is passed
                // straight on.
                songApiHelper.RequestNewSong(lessonTitle, director, true, false, null, new Action<bool, string>((bool success, string songId) =>
                {
              
                    CreateSongPackageWithSongID(songId, lessonPath, classArtwork);
                }), "", "", "", "");
            }
            else
            {
                SaveNextLessonsNodesInQueue();
            }
        }


        /// <summary>
        /// Sends the queued lessons one after another. The next send starts from the callback,
        /// whether or not the previous one succeeded. After the last one, it sets the collapsed
        /// state of currentNode, refreshes the cached songs, and only then downloads the tree
        /// again, so the new song names are cached.
        /// </summary>
        void SaveNextLessonsNodesInQueue()
        {
            if (convertedLessonsToSaveQueue.Count > 0)
            {
                var newLesson = convertedLessonsToSaveQueue.Dequeue();
                classController.SendNewDataToServer(newLesson, new Action<bool>(
                    sucess =>
                    {
                        SaveNextLessonsNodesInQueue();
                    })
                    ,false);
            }
            else
            {
                classController.ChangeCollapsedState(currentNode, true);
                cachedUserSongsProvider.UpdateCachedUserSongs(new Action(() => {
                    classController.RedownloadTree(null);
                })); }
        }
        #region Buttons Events

        /// <summary>
        /// Sets Waiting and empties both queues before the dialog opens. A cancelled or empty
        /// selection clears Waiting and stops.
        /// </summary>
        [UsedImplicitly]
        public void AddLessons()
        {
            Commerce.Instance.Waiting = true;
            filesToConvertToLessonsQueue.Clear();
            convertedLessonsToSaveQueue.Clear();
            OpenMultipleFiles("Import Lesson", null, new string[] { "mid" }, "Import", paths =>
            {
                if (paths == null || paths.Length == 0)
                {
                    Commerce.Instance.Waiting = false;
                    return;
                }
                foreach (var path in paths)
                {
                   
                    Debug.Log("EXTENSION OF FILE "+Path.GetExtension(path));
                    Commerce.Instance.Waiting = true;
                    // Keeps any path whose extension contains "mid", such as ".mid" or ".midi". If
                    // no path matches, the chain goes straight to the save step with nothing
                    // queued, which still redownloads the tree.
                    if (Path.GetExtension(path).Contains("mid"))
                    {
                        filesToConvertToLessonsQueue.Enqueue(path);
                        
                    }
                }
               
           
               ConvertNextLessonInQueue();
            });
        }


        /// <summary>
        /// Asks for confirmation before deleting. After a successful server delete, the node is
        /// removed from the local tree and the fields are cleared; Waiting is released once the
        /// redownload returns. On failure, Waiting is released at once.
        /// </summary>
        [UsedImplicitly]
        public void DeleteNode()
        {
            Commerce.Instance.MessageBox.Show($"Deleting {currentNode.nodeType}", "",
                $"Are you sure you want to delete the {currentNode.nodeType} from the list ? ", "",
                "Yes", "No", true, false,
                () =>
                {
                    Commerce.Instance.Waiting = true;
                    editorFields.DeleteNode(currentNode, new Action<bool>(
                     success =>
                     {
                         if (success)
                         {
                             classController.RemoveNodeInTree(currentNode);
                             ClearFieldsAndListeners();
                             classController.RedownloadTree(new Action<bool>(
                                 downloadSucess =>
                                 {
                                     Commerce.Instance.Waiting = false;
                                 })
                             );
                         }
                         else
                         {
                             Commerce.Instance.Waiting = false;
                         }

                     })
                    );
                }, null
            );

        }

        /// <summary>
        /// Accepts jpg, jpeg and png. An empty path from the dialog leaves the artwork as it is.
        /// </summary>
        [UsedImplicitly]
        public void UploadClassImage()
        {
            string[] fileFormats = new string[] { "jpg", "jpeg", "png" };
            Commerce.Instance.Waiting = true;
            Component_FileDialog.FileDialog.OpenSingleFile("Upload ArtWork", null, fileFormats, "Upload", path =>
            {
                Commerce.Instance.Waiting = false;
                if (string.IsNullOrEmpty(path)) return;
                LoadUploadedPhoto(path);
            });
        }

        /// <summary>
        /// Clears only the local artwork and its preview; nothing is passed to editorFields here.
        /// </summary>
        [UsedImplicitly]
        public void DeleteArtwork()
        {
            classArtwork = null;
            artworkImage.gameObject.SetActive(false);
            emptyArtworkGameObject.SetActive(true);
        }
        [UsedImplicitly]
        public void OpenProducerEditor()
        {
            // Swaps the general fields for the producer editor; CloseProducerEditor swaps them
            // back.
            defaultParent.SetActive(false);
            producerEditor.Open();
        }
        [UsedImplicitly]
        public void CloseProducerEditor()
        {
            defaultParent.SetActive(true);
            producerEditor.HideEditor();
        }


        /// <summary>
        /// Copies the class, its modules and their topics through the request queue. Each level is
        /// requested from its parent's callback, with the clone's parent set to the new copy;
        /// lessons are not copied. A module counts as finished when it has no topics or when all
        /// its topic callbacks have returned. Once every module has finished, the tree is
        /// downloaded again and Waiting is cleared. Success flags are ignored, so a failure still
        /// advances the counters. The counts are read from currentNode inside the callbacks.
        /// </summary>
        [UsedImplicitly]
        public void DuplicateClassStructure()
        {
            Commerce.Instance.Waiting = true;
            var classDuplicate = (TreeObject)currentNode.Clone();

            // create class
            requestManager.EnqueueRequest(new NewClassNodeRequest(classDuplicate, requestManager, 
                new Action<bool>((bool classSuccess) =>
                {
                    classController.currentSelectedNodeId = classDuplicate.id;
                    if (currentNode.childList.Count == 0)
                    {
                        classController.RedownloadTree();
                        Commerce.Instance.Waiting = false;

                    }
                    else
                    {
                        // Example: with 2 modules, one with 3 topics and one with none, the empty
                        // module adds 1 when it is created. The other adds 1 after its third topic
                        // callback, and reaching 2 triggers the redownload.
                        int  modulesCompleted = 0;
                        for (int moduleIndex = 0; moduleIndex < currentNode.childList.Count; moduleIndex++)
                        {
                            // Copied into a local so that each callback keeps its own module
                            // index, not the loop's final value.
                            int currentModuleIndex = moduleIndex;
                            var moduleDuplicate = (TreeObject)currentNode.childList[currentModuleIndex].Clone();
                            moduleDuplicate.parent = classDuplicate;
                            requestManager.EnqueueRequest(new NewClassNodeRequest(moduleDuplicate, requestManager,
                                new Action<bool>((bool moduleSuccess) =>
                                {
                                    if (currentNode.childList[currentModuleIndex].childList.Count == 0)
                                    {
                                        modulesCompleted++;

                                        if (modulesCompleted == currentNode.childList.Count)
                                        {
                                            classController.RedownloadTree();
                                            Commerce.Instance.Waiting = false;

                                        }
                                    }
                                    else
                                    {
                                        int topicCompleted = 0;

                                        for (int topic = 0; topic < currentNode.childList[currentModuleIndex].childList.Count; topic++)
                                        {
                                            int topicIndex = topic;
                                            var topicDuplicate = (TreeObject)currentNode.childList[currentModuleIndex].childList[topicIndex].Clone();
                                            topicDuplicate.parent = moduleDuplicate;
                                            // Counts the topic callbacks of this module only, and
                                            // marks the module finished when all of them have
                                            // returned.
                                            void topicCallback(bool topicSuccess)
                                            {
                                                topicCompleted++;
                                                if (topicCompleted == currentNode.childList[currentModuleIndex].childList.Count)
                                                {
                                                    modulesCompleted++;
                                                    if (modulesCompleted == currentNode.childList.Count)
                                                    {
                                                        classController.RedownloadTree();
                                                        Commerce.Instance.Waiting = false;
                                                    }
                                                }
                                            }

                                            requestManager.EnqueueRequest(new NewClassNodeRequest(topicDuplicate, requestManager,
                                            new Action<bool>((bool topicCreateSucess) =>
                                            {
                                                topicCallback(topicCreateSucess);
                                            })
                                            ), null);


                                          
                                        }
                                    }
                                    })
                                ), null);
                        }
                    }
                })
                ), null);
           
        }

        /// <summary>
        /// Fetches the lesson's song by song_id, then opens it in the home controller's editor.
        /// Waiting is cleared before navigating. A failed fetch, or a failed GotoEdit, shows the
        /// network problem popup.
        /// </summary>
        [UsedImplicitly]
        public void EditLessonSong()
        {
            Commerce.Instance.Waiting = true;
            WebApi.ContentGet(((LessonData)currentNode).song_id.ToString(), 
                new Action<bool,Content>(
                (sucess,song)=>{

                    Commerce.Instance.Waiting = false;
                    if(sucess)
                        Commerce.Instance.HomeController.GotoEdit(song,new Action<bool>(
                            (sucessfull)=>{
                                if (!sucessfull)
                                    Commerce.Instance.ShowPopupNetworkProblem();
                            }));
                    else
                        Commerce.Instance.ShowPopupNetworkProblem();
                }));
        }
        #endregion
        /// <summary>
        /// Convert.FromBase64String throws FormatException when a cover is neither a URL nor valid
        /// base64.
        /// </summary>
        private byte[] Base64StringToBytes(string b64_string)
        {
            return System.Convert.FromBase64String(b64_string);
        }

        /// <summary>
        /// The 0 by 0 size is only a starting point: LoadImage resizes the texture to the decoded
        /// PNG or JPG.
        /// </summary>
        private Texture2D CreateArtworkFromBytes(byte[] imageData)
        {
            Texture2D texture = new Texture2D(0, 0, TextureFormat.RGB24, false);
            texture.LoadImage(imageData);
            return texture;
        }

        /// <summary>
        ///  Submit the preview of lesson dropdown has to be disable
        /// </summary>
        /// <param name="active"></param>
        void UnlockSetActiveLessonField(bool active)
        {
            // When false, the toggle is locked and switched off; when true, it is unlocked and
            // keeps its state. Changing isOn fires onValueChanged, so turning the toggle off
            // reaches OnActiveChanged if the listener is bound.
            isActiveField.interactable = active;
            isActiveField.isOn = active ? isActiveField.isOn : false;
        }

        /// <summary>
        /// Decodes the chosen file into the preview and stores it in classArtwork. It is then
        /// encoded again as JPG and sent as base64 through OnArtworkChanged, so a PNG upload is
        /// stored as JPG.
        /// </summary>
        private void LoadUploadedPhoto(string path)
        {
            byte[] imageBytes = File.ReadAllBytes(path);
            Texture2D texture = new Texture2D(0, 0, TextureFormat.RGB24, false);
            texture.LoadImage(imageBytes);
            artworkImage.texture = texture;
            classArtwork =  artworkImage.texture as Texture2D;
   
            Debug.Log("Class Got New Artwork " + uploadPhoto);
           
            artworkImage.gameObject.SetActive(true);
            emptyArtworkGameObject.SetActive(false);
            byte[] bytes = texture.EncodeToJPG();
            uploadPhoto = Convert.ToBase64String(bytes);
            editorFields.OnArtworkChanged(uploadPhoto);
        }
    }
}
