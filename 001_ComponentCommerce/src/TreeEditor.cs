/*
 * Sends tree nodes to one of two editors: Class nodes to the class editor, every other node type
 * to a shared editor. Initialize creates a cached user-songs provider, starts its update, and
 * injects it with the controller and request manager into both editors, so it must run before
 * OpenEditor. OpenEditor hides the other editor and reloads the chosen one only when that editor
 * is closed or shows a different node. Unsaved content is reported while the request manager still
 * holds requests.
 */
using UnityEngine;

namespace Component_Commerce
{
    public class TreeEditor : MonoBehaviour, ITreeEditor
    {
        [SerializeField] ClassesEditor classEditor = default;
        [SerializeField] ClassesEditor othersEditor = default;

        CachedUserSongsProvider cachedUserSongProvider;
        /// <summary>
        /// Null until OpenEditor first picks an editor; UpdateCurrentFieldOrder depends on it being
        /// set.
        /// </summary>
        ClassesEditor currentEditor;
        ITreeClassController classController;
        IClassesRequestManager classesRequestManager;
        public void Initialize(ITreeClassController classController, IClassesRequestManager classesRequestManager)
        {
            cachedUserSongProvider = new CachedUserSongsProvider();

            this.classController = classController;
            othersEditor.HideEditor();
            
            this.classesRequestManager = classesRequestManager;

            cachedUserSongProvider.UpdateCachedUserSongs(null);
            InitializeEditor(classEditor);
            InitializeEditor(othersEditor);
        }

        private void InitializeEditor(ClassesEditor editor)
        {
            editor.InjectDependencies(new SongApiHelper(), this, classesRequestManager, classController, cachedUserSongProvider);   
        }

        public void CloseEditors()
        {
            othersEditor.HideEditor();
            classEditor.HideEditor();
        }

        public void OpenEditor(TreeObject nodeData)
        {
            switch (nodeData.nodeType)
            {
                case ClassNodeType.Class:
                    if (!classEditor.IsOpened() || 
                        classEditor.currentNode.id != nodeData.id)
                    {
                        othersEditor.HideEditor();
                        currentEditor = classEditor;
                        currentEditor.UpdateEditorToNewNode(nodeData);
                    }
                    break;    
                default:
                    if (!othersEditor.IsOpened() || 
                        othersEditor.currentNode.nodeType != nodeData.nodeType ||
                        othersEditor.currentNode.id != nodeData.id)
                    {
                        classEditor.HideEditor();
                        currentEditor = othersEditor;
                        currentEditor.UpdateEditorToNewNode(nodeData);
                    }
                    break;
            }
        }

        public bool HasContentToSave()
        {
            return classesRequestManager.HasRequests;
        }

        public void UpdateCurrentFieldOrder()
        {
            currentEditor.UpdateCurrentFieldOrder();
        }
    }
}
