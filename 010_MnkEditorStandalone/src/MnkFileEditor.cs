/*
 * Implements the FileEditor hooks by forwarding them through IContentEditor to a SongPackageEditor
 * created from a prefab in Initialize, which must run before any hook.
 */
using System.IO;
using Component_MnkEditor;
using UnityEngine;
using EditorInterface;

namespace MnkEditorStandalone
{
    public class MnkFileEditor : FileEditor
    {
        private SongPackageEditor songPackageEditor;
        
        [SerializeField]
        private SongPackageEditor songPackageEditorPrefab;
        
        
        
        public void Initialize()
        {
            // Parented under this object with instantiateInWorldSpace false, so it keeps the
            // prefab's local placement.
            songPackageEditor = Instantiate(songPackageEditorPrefab, transform, false);
            
            songPackageEditor.Initialize();
            
            // Keeps the editor's displayed name in step with each path change, including
            // "Untitled" for new or closed files.
            FilePathChanged += () => songPackageEditor.FileNameWithoutExtension = FileNameWithoutExtension;
        }
        
        protected override void CreateFile()
        {
            ((IContentEditor)songPackageEditor).Create(null);
        }
        
        protected override void DestroyFile()
        {
            ((IContentEditor)songPackageEditor).Load(null);
        }
        
        protected override void ReadFile(string path)
        {
            ((IContentEditor)songPackageEditor).Load(path);
        }
        
        protected override void WriteFile(string path)
        {
            ((IContentEditor)songPackageEditor).Save(path);
        }
    }
}
