/// <summary>
/// Editor contract offering save, create and load, with no arguments or results.
/// </summary>
public interface ICommerceEditor
{
    void Save();
    
    void Create();
    
    void Load();
}
