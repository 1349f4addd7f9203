namespace EditorInterface
{
    /// <summary>
    /// An editor the studio (and the standalone editor) drives: make a new content from table data,
    /// load a file (null unloads), save to a file, and check the content before it is submitted.
    /// </summary>
    public interface IContentEditor
    {
        void Create(object parameters);

        void Load(string path);

        void Save(string path);

        bool Validate();
    }
}
