/*
 * Wraps the FileDialog open and save calls with a blocker callback, when one is assigned. The
 * blocker is switched on before each dialog opens and switched off when the dialog's result
 * arrives, before the caller's action runs.
 */
using System;
using Component_FileDialog;

namespace Component_MnkEditor
{
    public static class MnkEditorFileDialog
    {
        /// <summary>
        /// Optional hook that receives true while a dialog is pending and false once it returns.
        /// When left null, the wrappers skip it.
        /// </summary>
        public static Action<Boolean> ChangeBlockerState;

        public static void OpenSingleFile(String title, String startingDirectory, String[] extensionArray, String buttonName, Action<String> action)
        {
            if (ChangeBlockerState != null)
                ChangeBlockerState(true);

            FileDialog.OpenSingleFile(title, startingDirectory, extensionArray, buttonName, (String result) =>
            {
                HandleResult<String>(action, result);
            });
        }

        public static void OpenMultipleFiles(String title, String startingDirectory, String[] extensionArray, String buttonName, Action<String[]> action)
        {
            if (ChangeBlockerState != null)
                ChangeBlockerState(true);

            FileDialog.OpenMultipleFiles(title, startingDirectory, extensionArray, buttonName, (String[] result) =>
            {
                HandleResult<String[]>(action, result);
            });
        }

        public static void SaveSingleFile(String title, String message, String startingDirectory, String defaultName, String[] extensionArray, String buttonName, Action<String> action)
        {
            if (ChangeBlockerState != null)
                ChangeBlockerState(true);

            FileDialog.SaveSingleFile(title, message, startingDirectory, defaultName, extensionArray, buttonName, (String result) =>
            {
                HandleResult<String>(action, result);
            });
        }

        /// <summary>
        /// Shared completion path for all three wrappers. A null action is ignored, but the blocker
        /// is still released.
        /// </summary>
        private static void HandleResult<T>(Action<T> action, T result)
        {
            if (ChangeBlockerState != null)
                ChangeBlockerState(false);

            if (action != null && action != null)
                action(result);
        }
    }
}
