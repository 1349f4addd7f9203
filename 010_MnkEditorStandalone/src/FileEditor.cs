/*
 * Tracks whether a document is open and what its path is. Open, new, save and close requests map
 * onto four abstract hooks that subclasses implement. Every path assignment raises FilePathChanged
 * so that listeners can refresh.
 */
using System;
using System.IO;
using UnityEngine;

namespace MnkEditorStandalone
{
    public abstract class FileEditor : MonoBehaviour {

        /// <summary>
        /// Raised on every FilePath assignment, even when the new value equals the old one.
        /// </summary>
        public event Action FilePathChanged;

        /// <summary>
        /// Yields "Untitled" when no file is open or the file has no path yet; otherwise it yields
        /// the bare name, e.g. "songs/a.mnk" gives "a".
        /// </summary>
        public string FileNameWithoutExtension
        {
            get
            {
                if (HasFile)
                {
                    if (!string.IsNullOrEmpty(FilePath))
                    {
                        return Path.GetFileNameWithoutExtension(FilePath);
                    }

                    return "Untitled";
                }

                return "Untitled";
            }
        }

        public string FilePath
        {
            get { return filePath; }

            private set
            {
                filePath = value;

                if (FilePathChanged != null)
                {
                    FilePathChanged();
                }
            }
        }

        public bool HasFile { get; private set; }
        
        private string filePath;



        public void CloseFile()
        {
            // HasFile is cleared before FilePath is set so FilePathChanged handlers already see
            // the closed state; NewFile, OpenFile and SaveAsFile use the same order.
            HasFile = false;
            FilePath = null;
            
            DestroyFile();
        }

        public void NewFile()
        {
            HasFile = true;
            FilePath = null;

            CreateFile();
        }

        public void OpenFile(string path)
        {
            HasFile = true;
            FilePath = path;
            
            ReadFile(path);
        }

        public void SaveAsFile(string path)
        {
            HasFile = true;

            FilePath = path;
            
            WriteFile(path);
        }

        public void SaveFile()
        {
            // Does nothing for a new file that has no path yet; callers must route that case to
            // SaveAsFile.
            if (!string.IsNullOrEmpty(FilePath))
            {
                SaveAsFile(FilePath);
            }
        }



        protected abstract void CreateFile();

        protected abstract void DestroyFile();

        protected abstract void ReadFile(string path);

        protected abstract void WriteFile(string path);
    }
}
