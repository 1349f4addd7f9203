/*
 * On start, picks a canvas scale from the monitor width, then initializes the file editor before
 * the file menu, since the menu may immediately open a command-line file.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MnkEditorStandalone
{
    public class MnkEditor : MonoBehaviour
    {
        [SerializeField]
        private FileMenu fileMenu;
        
        [SerializeField]
        private MnkFileEditor mnkFileEditor;
        
    
    
        private void AdjustResolution()
        {
            Screen.fullScreen = false;

            var width = Screen.currentResolution.width;

            // Widths from 1300 to 2200, e.g. 1920, keep the scaler's existing factor.
            if (width < 1300)
            {
                GetComponent<CanvasScaler>().scaleFactor = 0.85f;
            }

            if (width > 2200)
            {
                GetComponent<CanvasScaler>().scaleFactor = 1.75f;
            }
        }

        private void Start()
        {
            AdjustResolution();

            mnkFileEditor.Initialize();
                
            fileMenu.Initialize();
        }
    }
}
