/*
 * Hosts the song package editor: a tab menu over the child TabPages, zip-based loading and saving,
 * validation, and keyboard handling. Initialize must run first. It finds the menu, the pages and
 * the metadata tab, adds every page to the menu, and hides the editor. Load swaps in a package,
 * subscribes to its Changed event and opens the first page. Unload hides the current page and
 * detaches the package. Package changes reach this class's Changed event through Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Component_DorderiaEditor;
using Component_MnkPlayer;
using Component_MusicXml;
using Component_Calrero;
using Component_Zip;
using EditorInterface;
using Mnk.SongPackage;
using JetBrains.Annotations;
using Calrero.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Component_MnkEditor
{
	public class SongPackageEditor : MonoBehaviour, IContentEditor
	{
		public event Action<string> Changed;

		public GameObject Blocker => blocker;
		public string FileNameWithoutExtension { get; set; }
		public MessageBox MessageBox => messageBox;
		public SongPackage SongPackage { get; private set; }

		public void Create(object parameters)
		{
			var songPackage = SongPackage.Create();
			songPackage.InitializeSongPackageMetaData(parameters);
			Load(songPackage);
		}

		public void Initialize()
		{
			ValidatorConfig.Initialize();
			messageBox.Hide();
			blocker.SetActive(false);
			FileNameWithoutExtension = "Untitled";
			menu = GetComponentInChildren<TabMenu>();
			// Passing true includes pages on inactive objects.
			pages = GetComponentsInChildren<TabPage>(true);
			// SetGenres, SetLanguages and SetTags all forward to the first MetadataTab found here.
			foreach (var page in pages)
			{
				if (page is MetadataTab metadata)
				{
					metadataTab = metadata;
					break;
				}
			}
			menu.Initialize();
			foreach (var page in pages)
			{
				page.Initialize(this);
				menu.Add(page.Title);
			}
			menu.Pressed += ShowPage;
			// The chords, lyrics and preview tabs stay hidden until a package with MIDI bytes is
			// loaded.
			ShowMidiOnlyNavigation(false);
			// Running Initialize again detaches any previously loaded package.
			if (SongPackage != null)
			{
				SongPackage.Changed -= OnChanged;
				SongPackage = null;
			}
			// The editor stays hidden until Load brings in a package.
			gameObject.SetActive(false);
			SetLanguages(defaultLanguages.Values);
			SetGenres(defaultGenres.Values);
			SetTags(defaultTags.Values);
			// File dialogs show and hide this editor's blocker while they are open.
			MnkEditorFileDialog.ChangeBlockerState = Blocker.SetActive;
		}

		public void Load(string path)
		{
			if (!string.IsNullOrEmpty(path))
			{
				var sourceReader = new ZipReader(path, Application.persistentDataPath);
				var songPackage = SongPackage.Open(sourceReader);
				Load(songPackage);
			}
			else
				Load((SongPackage)null);
		}

		public void Load(SongPackage songPackage)
		{
			// Unloading first hides the current page and removes the handler from the previous
			// package, so events from it no longer reach this editor.
			Unload();
			if (songPackage == null)
				return;
			SongPackage = songPackage;
			SongPackage.Changed += OnChanged;
			gameObject.SetActive(true);
			// Some tabs apply only to packages that carry MIDI data, so they are shown only when
			// MidiBytes is present.
			ShowMidiOnlyNavigation(SongPackage.MidiBytes != null);
			if (pages.Length > 0)
				ShowPage(pages[0].Title);
		}

		public void Save(string path)
		{
			if (SongPackage == null)
				return;
			var destinationWriter = new ZipWriter(path);
			SongPackage.Save(destinationWriter);
		}

		public void SetGenres(IEnumerable<string> values)
		{
			metadataTab.SetGenres(values);
		}

		public void SetIsArtworkMandatory(bool value)
		{
			ValidatorConfig.IsArtworkMandatory = value;
		}

		public void SetLanguages(IEnumerable<string> values)
		{
			metadataTab.SetLanguages(values);
		}

		public void SetTags(IEnumerable<string> values)
		{
			metadataTab.SetTags(values);
		}

		public void ShowMidiOnlyNavigation(bool value)
		{
			menu.SetVisible("chords", value);
			menu.SetVisible("lyrics", value);
			menu.SetVisible("preview", value);
		}

		/// <summary>
		/// Hides the current page and clears the highlight, then shows the first page whose title
		/// matches. A null or unknown title leaves no page shown, which is how Unload closes the
		/// current page.
		/// </summary>
		public void ShowPage(string title)
		{
			if (currentPage != null)
			{
				currentPage.Hide();
				currentPage = null;
				menu.SetHighlight(null);
			}
			foreach (var page in pages)
			{
				if (page.Title != title)
					continue;
				currentPage = page;
				menu.SetHighlight(currentPage.Title);
				page.Show();
				return;
			}
		}

		public void Unload()
		{
			if (SongPackage != null)
			{
				ShowPage(null);
				SongPackage.Changed -= OnChanged;
				SongPackage = null;
				gameObject.SetActive(false);
			}
		}

		public bool Validate()
		{
			// Returns false when no package is loaded.
			return SongPackage != null && SongPackageValidator.Validate(SongPackage, ValidatorConfig);
		}

		/// <summary>
		/// Return and Escape answer the message box while it is open and use up the key. Otherwise,
		/// Tab on a selectable with explicit navigation moves to its down neighbour, or its up
		/// neighbour with Shift. The newly selected input field is activated, and a dropdown is
		/// opened. Return on a selected button clears the selection and then clicks it.
		/// </summary>
		[UsedImplicitly]
		private void Update()
		{
			if (messageBox.gameObject.activeInHierarchy)
			{
				if (Input.GetKeyDown(KeyCode.Return))
				{
					messageBox.ButtonYes();
					return;
				}
				if (Input.GetKeyDown(KeyCode.Escape))
				{
					messageBox.ButtonNo();
					return;
				}
			}
			var system = EventSystem.current;
			if (system == null)
				return;
			var gameObject = system.currentSelectedGameObject;
			if (gameObject == null || !gameObject.activeInHierarchy)
				return;
			var selectable = gameObject.GetComponent<Selectable>();
			if (selectable == null)
				return;
			if (Input.GetKeyDown(KeyCode.Tab) && selectable.navigation.mode == Navigation.Mode.Explicit)
			{
				bool reverse = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
				var next = reverse ? selectable.FindSelectableOnUp() : selectable.FindSelectableOnDown();
				if (next == null)
					return;
				next.Select();
				var inputField = next.GetComponent<InputField>();
				if (inputField != null)
					inputField.ActivateInputField();
				var edit = next.GetComponent<Dropdown>();
				if (edit != null)
					edit.Show();
				return;
			}
			if (Input.GetKeyDown(KeyCode.Return))
			{
				var button = selectable.GetComponent<Button>();
				if (button != null)
				{
					system.SetSelectedGameObject(null);
					button.onClick.Invoke();
				}
			}
		}

		private void OnChanged(string name)
		{
			// The event is read again inside the action passed to Dispatcher.Run, so a handler
			// removed in the meantime is not invoked.
			if (Changed != null)
				Dispatcher.Run(() => Changed?.Invoke(name));
		}

		[SerializeField] private GameObject blocker;
		private TabPage currentPage;
		[SerializeField] private StringListAsset defaultGenres;
		[SerializeField] private StringListAsset defaultLanguages;
		[SerializeField] private StringListAsset defaultTags;
		private TabMenu menu;
		[SerializeField] private MessageBox messageBox;
		private MetadataTab metadataTab;
		private TabPage[] pages;
		/// <summary>
		/// Serialized settings used by Validate. SetIsArtworkMandatory changes the artwork rule in
		/// them.
		/// </summary>
		public SongPackageValidatorConfig ValidatorConfig;
	}
}
