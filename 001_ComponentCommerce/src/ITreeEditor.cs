/*
 * Opens a node in an editor, closes editors and reports unsaved content.
 */
namespace Component_Commerce
{	
	public interface ITreeEditor
	{
		void CloseEditors();
		bool HasContentToSave();
		void OpenEditor(TreeObject node);
        void UpdateCurrentFieldOrder();
    }
}
