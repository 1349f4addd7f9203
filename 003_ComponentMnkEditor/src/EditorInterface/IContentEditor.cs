namespace EditorInterface
{
	/// <summary>
	/// A document editor that a host (the standalone file menu, the commerce and studio screens)
	/// drives without knowing the document type.
	/// </summary>
	public interface IContentEditor
	{
		/// <summary>
		/// Starts a new document; the host may pass initial values (null for none).
		/// </summary>
		void Create(object parameters);

		/// <summary>
		/// Opens the document at path; null or empty unloads the current one.
		/// </summary>
		void Load(string path);

		void Save(string path);

		/// <summary>
		/// True when the document is complete enough to be submitted.
		/// </summary>
		bool Validate();
	}
}
