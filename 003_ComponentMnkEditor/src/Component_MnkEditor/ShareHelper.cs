/*
 * Lets the user save a copy of a recording. It asks for a destination with a save dialog and
 * copies the source file there, overwriting any existing file.
 */
using System.IO;

namespace Component_MnkEditor
{
	public static class ShareHelper
	{
		public static void SaveRecording(string source)
		{
			if (string.IsNullOrEmpty(source))
				return;
			string fileName = Path.GetFileName(source);
			// Removes the leading dot, so ".wav" becomes "wav" for the dialog's extension filter.
			string extension = Path.GetExtension(fileName).Remove(0, 1);
			MnkEditorFileDialog.SaveSingleFile
			(
				"Save Recording",
				"Save Recording",
				null,
				fileName,
				new []{extension},
				"Download",
				destination =>
				{
					// A null or empty destination skips the copy.
					if (!string.IsNullOrEmpty(destination))
						CopyFile(source, destination);
				}
			);
		}

		private static void CopyFile(string source, string destination)
		{
			if (File.Exists(source))
				File.Copy(source, destination, true);
		}
	}
}
