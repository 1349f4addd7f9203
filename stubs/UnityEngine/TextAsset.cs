// Stand-in for UnityEngine.TextAsset: a text file brought in as an asset (asset bundles, Resources).
using System.Text;

namespace UnityEngine
{
  public class TextAsset : Object
  {
    private readonly byte[] content;

    public TextAsset() : this(string.Empty) { }

    public TextAsset(string text)
    {
      content = Encoding.UTF8.GetBytes(text ?? string.Empty);
    }

    internal TextAsset(string name, byte[] content)
    {
      this.name = name;
      this.content = content;
    }

    public string text => Encoding.UTF8.GetString(content);
  }
}
