using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce
{
    /// <summary>
    /// Tells the teacher whether the edits of the class tree reached the server: "Saving..." while
    /// a request runs, then "All changes saved" or "Changes not saved".
    /// </summary>
    public class ClassesEditorStatusDisplay : MonoBehaviour, IClassesEditorStatusDisplay
    {
        public const string SavingText = "Saving...";
        public const string SavedText = "All changes saved";
        public const string NotSavedText = "Changes not saved";

        [SerializeField] private Text statusLabel;

        public void Initialize()
        {
            statusLabel.text = string.Empty;
        }

        public void HandleTryingToSaveField()
        {
            statusLabel.text = SavingText;
        }

        public void HandleFieldResponse(bool success)
        {
            statusLabel.text = success ? SavedText : NotSavedText;
        }
    }
}
