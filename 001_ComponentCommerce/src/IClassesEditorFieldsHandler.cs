/*
 * Receives edits from the fields of a class editor, one handler per field, and deletes a tree
 * node, reporting success through a callback. Order and pre-required id arrive as strings, while
 * difficulty and song pick arrive as integers.
 */
using System;

namespace Component_Commerce
{	
	public interface IClassesEditorFieldsHandler
	{
		void DeleteNode(TreeObject data, Action<bool> callback);
		void OnActiveChanged(bool value);
		void OnArtworkChanged(string value);
		void OnDescriptionChanged(string value);
		void OnDifficultyChanged(int value);
		void OnGroupNameChanged(string value);
		void OnOrderChanged(string value);
		void OnPickSongValueChanged(int value);
		void OnPreRequiredIdChanged(string value);
		void OnPublicChanged(bool value);
		void OnVideoURLChanged(string value);
    }
}
