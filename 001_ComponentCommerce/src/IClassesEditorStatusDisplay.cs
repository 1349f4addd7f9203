/*
 * Shows save progress: a notice while a field is saving, then its result.
 */
namespace Component_Commerce
{	
	public interface IClassesEditorStatusDisplay
	{
		void HandleFieldResponse(bool success);
		void HandleTryingToSaveField();
    }
}
