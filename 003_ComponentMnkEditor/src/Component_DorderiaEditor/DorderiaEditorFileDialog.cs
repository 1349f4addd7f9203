using System;
using Component_MnkEditor;

namespace Component_DorderiaEditor
{
	/// <summary>
	/// The editor's file dialogs under the name the Dorderia tabs use; they go through
	/// MnkEditorFileDialog so the editor's blocker is raised while a dialog is open.
	/// </summary>
	public static class DorderiaEditorFileDialog
	{
		public static void OpenSingleFile(string title, string startingDirectory, string[] extensionArray, string buttonName, Action<string> action)
		{
			MnkEditorFileDialog.OpenSingleFile(title, startingDirectory, extensionArray, buttonName, action);
		}

		public static void SaveSingleFile(string title, string message, string startingDirectory, string defaultName, string[] extensionArray, string buttonName, Action<string> action)
		{
			MnkEditorFileDialog.SaveSingleFile(title, message, startingDirectory, defaultName, extensionArray, buttonName, action);
		}
	}
}
