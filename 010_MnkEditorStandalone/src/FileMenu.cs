/*
 * Binds the file menu buttons to a FileEditor, running open and save-as dialogs for the configured
 * extension while an optional blocker object covers the UI. It listens to FilePathChanged to
 * update the label, the window title and the objects shown only while a file is open. Initialize
 * must run once, after the editor is ready, and may open a .mnk file named on the command line.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Component_FileDialog;

namespace MnkEditorStandalone
{
    public class FileMenu : MonoBehaviour
    {
        [SerializeField]
        private GameObject blocker;

        [SerializeField]
        private Text currentFileLabel;

        [SerializeField]
        private FileEditor fileEditor;
        
        [SerializeField]
        private string fileExtension;
        
        [SerializeField]
        private GameObject[] withFileOnlyObjects;



        public void ButtonClose()
        {
            if (!fileEditor.HasFile)
            {
                return;
            }
            
            fileEditor.CloseFile();
        }

        public void ButtonNew()
        {
            fileEditor.NewFile();
        }

        public void ButtonOpen()
        {
            // The blocker stays up until the dialog callback runs. It is lowered before the path
            // is checked, so a cancelled dialog that returns an empty path also clears it.
            ChangeBlockerState(true);

            FileDialog.OpenSingleFile(
                "Open",
                null,
                new[] { fileExtension },
                "Open",
                (path) =>
                {
                    ChangeBlockerState(false);
                
                    if (!string.IsNullOrEmpty(path))
                    {
                        fileEditor.OpenFile(path);
                    }
                }
            );
        }

        public void ButtonSave()
        {
            if (!fileEditor.HasFile)
            {
                return;
            }
            
            // A new file has no path yet, so saving falls through to the Save As dialog.
            if (!string.IsNullOrEmpty(fileEditor.FilePath))
            {
                fileEditor.SaveFile();
            }
            else
            {
                ButtonSaveAs();
            }
        }
        
        public void ButtonSaveAs()
        {
            if (!fileEditor.HasFile)
            {
                return;
            }
            
            ChangeBlockerState(true);

            FileDialog.SaveSingleFile(
                "Save As",
                string.Empty,
                ".",
                "*." + fileExtension,
                new[] { fileExtension },
                "Save",
                (path) =>
                {
                    ChangeBlockerState(false);
                    
                    if (!string.IsNullOrEmpty(path))
                    {
                        fileEditor.SaveAsFile(path);
                    }
                }
            );
        }

        public void Initialize()
        {
            currentFileLabel.gameObject.SetActive(false);
            
            // Subscribing before the command-line open lets that open update the title and
            // buttons.
            fileEditor.FilePathChanged += OnFileEditorOnFilePathChanged;
            
            // Objects that need a file start hidden, matching an editor with no file.
            UpdateVisibleButtons(false);
            
            ChangeBlockerState(false);

            OpenPathFromCommandLineArgs();
        }



        private void ChangeBlockerState(bool value)
        {
            if (blocker != null)
            {
                blocker.SetActive(value);
            }
        }
        
        private void OnFileEditorOnFilePathChanged()
        {
            // HasFile is checked first because CloseFile and NewFile both clear the path; a closed
            // file gives an empty title and a new one gives "Untitled".
            if (!fileEditor.HasFile)
            {
                SetTitle(String.Empty);
            }
            else if (string.IsNullOrEmpty(fileEditor.FilePath))
            {
                SetTitle("Untitled");
            }
            else
            {
                SetTitle(fileEditor.FilePath);
            }

            UpdateVisibleButtons(fileEditor.HasFile);
        }
        
        private void OpenPathFromCommandLineArgs()
        {
            // Picks the first argument ending in ".mnk" (case-sensitive) that names an existing
            // file; if there is none, nothing opens.
            var file = Environment
                .GetCommandLineArgs()
                .FirstOrDefault((argument) => argument.EndsWith(".mnk") && System.IO.File.Exists(argument));
            
            if (file != null)
            {
                fileEditor.OpenFile(file);
            }
        }
        
        private void SetTitle(string path)
        {
            currentFileLabel.text = path;
            
            var title = Application.productName;
            // E.g. path "C:/a.mnk" gives "C:/a.mnk - " plus the product name; an empty path leaves
            // just the product name.
            if (!String.IsNullOrEmpty(path))
            {
                title = path + " - " + title;
            }
            
            WindowHelper.SetTitle(title);
        }
        
        private void UpdateVisibleButtons(bool value)
        {
            foreach (var gameObject in withFileOnlyObjects)
            {
                gameObject.SetActive(value);
            }
        }
    }
}
