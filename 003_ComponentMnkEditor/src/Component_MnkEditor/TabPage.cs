using Calrero.Data;
using UnityEngine;

namespace Component_MnkEditor
{
	/// <summary>
	/// One page of the song package editor. The editor finds its pages among its children, gives
	/// each an entry titled Title in the tab menu, and shows one page at a time.
	/// </summary>
	public abstract class TabPage : MonoBehaviour
	{
		public SongPackage SongPackage => SongPackageEditor.SongPackage;
		public SongPackageEditor SongPackageEditor { get; private set; }
		public string Title => title;

		public virtual void Hide()
		{
			gameObject.SetActive(false);
		}

		public virtual void Initialize(SongPackageEditor songPackageEditor)
		{
			SongPackageEditor = songPackageEditor;
		}

		public virtual void Show()
		{
			gameObject.SetActive(true);
		}

		[SerializeField] private string title;
	}
}
