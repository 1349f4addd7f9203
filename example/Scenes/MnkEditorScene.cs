// The standalone song package editor's scene "MnkEditor" (part 010 driving part 003), in its plainest form: what Unity's scene and
// prefab files hold and no code makes — the objects that the code finds among its children, the Inspector's values (file extension,
// default lists, tab titles) and the Inspector's wiring of widgets to handlers. The loader fills the rest (SongPackageEditor's
// ValidatorConfig, ToggleButton's On/Off objects).
//
//   MnkEditor (Canvas, CanvasScaler, MnkEditor)
//     FileEditor (MnkFileEditor, prefab SongPackageEditor: it holds the copy Initialize makes)
//     FileMenu (FileMenu "mnk"): New, Open, Save, Save As, Close buttons; CurrentFile label; Save/Save As/Close/CurrentFile shown with a file
//     Blocker (shown while a file dialog is open)
//   EventSystem
//
//   prefab SongPackageEditor: TabMenu (a ToggleButton prototype), Pages (MetadataTab "metadata", MidiTab "midi", PreviewTab "preview"
//   with the player's prefab of PlayerScene.cs, ValidateTab "validate"), MessageBox, Blocker.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Component_DorderiaEditor;
using Component_MnkEditor;
using Component_MnkPlayer;
using MnkEditorStandalone;
using UnityEngine;
using static Example.Inspector;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Runtime;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
  /// <summary>
  /// Builds the MnkEditor scene in code. Build makes an EventSystem and a canvas that holds the
  /// file editor, the file menu and a blocker, then links them to the MnkEditor component.
  /// BuildSongPackageEditor assembles the editor prefab: one stretched, hidden page per tab, a
  /// message box and default list assets, handed to the file editor as its prefab. Every page is
  /// made from the same few helpers at the bottom, which also wire each widget's event to a handler
  /// named by a string. Component fields are filled by name through Set, so the compiler does not
  /// catch a renamed field or handler.
  /// </summary>
  public static class MnkEditorScene
  {
    /// <summary>
    /// Name is used both as the canvas object's name and as the key under which Register hands
    /// Build over.
    /// </summary>
    public const string Name = "MnkEditor";

    // Inspector values of the StringListAssets: the last option of each dropdown is its catch-all.
    private static readonly string[] Genres = { "Bollywood", "Classical", "Devotional", "Folk", "Ghazal", "Pop", "Rock", "Other" };
    private static readonly string[] Languages = { "Hindi", "English", "Bengali", "Marathi", "Punjabi", "Tamil", "Telugu", "Other" };
    private static readonly string[] Tags = { "Romantic", "Sad", "Party", "Dance", "Wedding" };
    private static readonly string[] TimeSignatureNumerators = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12" };
    private static readonly string[] TimeSignatureDenominators = { "1", "2", "4", "8", "16" };
    private static readonly string[] Notations = { "None", "Voice", "Guitar", "Bass", "Keys", "VoiceS", "VoiceA", "VoiceT", "VoiceB" };

    /// <summary>
    /// Hands Build to SceneBuilders under Name instead of building anything now.
    /// </summary>
    public static void Register() => SceneBuilders.Register(Name, Build);

    public static void Build()
    {
      // The EventSystem and its StandaloneInputModule deliver pointer and key input to every
      // button, field and dropdown made below. It is a root object beside the canvas, not a child
      // of it.
      new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));

      var canvas = new GameObject(Name, typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
      var editor = canvas.AddComponent<MnkEditor>();

      // Child gives every object a RectTransform under its parent, so Stretch can then fill the
      // canvas with the file editor.
      var fileEditor = Child(canvas, "FileEditor").AddComponent<MnkFileEditor>();
      PlayerScene.Stretch(fileEditor.transform);
      // BuildSongPackageEditor returns the SongPackageEditor component, not its GameObject, and
      // that component is what the field receives.
      Set(fileEditor, "songPackageEditorPrefab", BuildSongPackageEditor());

      var fileMenu = Child(canvas, "FileMenu").AddComponent<FileMenu>();
      // Each Button call names a child after its label and wires onClick to the FileMenu method of
      // that name, with no argument. New and Open stay visible without a file.
      Button(fileMenu.gameObject, "New", fileMenu, "ButtonNew");
      Button(fileMenu.gameObject, "Open", fileMenu, "ButtonOpen");
      var save = Button(fileMenu.gameObject, "Save", fileMenu, "ButtonSave");
      var saveAs = Button(fileMenu.gameObject, "Save As", fileMenu, "ButtonSaveAs");
      var close = Button(fileMenu.gameObject, "Close", fileMenu, "ButtonClose");
      // The label starts with empty text. The menu is given it below as currentFileLabel.
      var currentFile = Label(fileMenu.gameObject, "CurrentFile", "");
      Set(fileMenu, "fileEditor", fileEditor);
      Set(fileMenu, "fileExtension", "mnk");
      Set(fileMenu, "currentFileLabel", currentFile);
      Set(fileMenu, "withFileOnlyObjects", new[] { save.gameObject, saveAs.gameObject, close.gameObject, currentFile.gameObject });
      // Blocker is created after FileEditor and FileMenu as the canvas's last child, so it draws
      // over both when shown.
      Set(fileMenu, "blocker", Child(canvas, "Blocker"));

      // MnkEditor is linked last, once both the menu and the file editor exist.
      Set(editor, "fileMenu", fileMenu);
      Set(editor, "mnkFileEditor", fileEditor);
    }

    // ------------------------------------------------------------------ the SongPackageEditor prefab

    public static SongPackageEditor BuildSongPackageEditor()
    {
      var root = Engine.NewPrefab("SongPackageEditor", typeof(RectTransform));
      PlayerScene.Stretch(root.transform);
      var editor = root.AddComponent<SongPackageEditor>();

      var menu = Child(root, "TabMenu").AddComponent<TabMenu>();
      // A null target makes Button add no click listener, so the tab prototype carries only its
      // label.
      Set(menu, "buttonPrototype", Button<ToggleButton>(menu.gameObject, "Tab", null, null));

      var pages = Child(root, "Pages");
      PlayerScene.Stretch(pages.transform);
      // Pages are added in this order, so their sibling order under Pages is metadata, midi,
      // preview, validate.
      BuildMetadataTab(pages);
      BuildMidiTab(pages);
      BuildPreviewTab(pages);
      BuildValidateTab(pages);

      // MessageBox and Blocker come after TabMenu and Pages in sibling order, so they draw over
      // the pages.
      Set(editor, "messageBox", BuildMessageBox(root));
      Set(editor, "blocker", Child(root, "Blocker"));
      // Each default list is a new StringListAsset over a copy of the static array, so changing
      // the asset leaves the arrays unchanged.
      Set(editor, "defaultGenres", List(Genres));
      Set(editor, "defaultLanguages", List(Languages));
      Set(editor, "defaultTags", List(Tags));
      return editor;
    }

    /// <summary>
    /// Every tab page is made here: a stretched child of Pages, inactive from the start, holding
    /// the page component T with its title set.
    /// </summary>
    private static T Page<T>(GameObject pages, string name, string title) where T : TabPage
    {
      var go = Child(pages, name);
      PlayerScene.Stretch(go.transform);
      // Pages start hidden: the editor shows one at a time.
      go.SetActive(false);
      var page = go.AddComponent<T>();
      Set(page, "title", title);
      return page;
    }

    private static void BuildMetadataTab(GameObject pages)
    {
      var tab = Page<MetadataTab>(pages, "MetadataTab", "metadata");
      var go = tab.gameObject;

      // Each Field call wires onValueChanged to the MetadataTab handler of the given name. The
      // string must match the handler exactly.
      Set(tab, "nameInputField", Field(go, "Name", tab, "InputFieldNameValueChanged"));
      Set(tab, "singerInputField", Field(go, "Singer", tab, "InputFieldSingerValueChanged"));
      Set(tab, "lyricistInputField", Field(go, "Lyricist", tab, "InputFieldLyricistValueChanged"));
      Set(tab, "directorInputField", Field(go, "Music Director", tab, "InputFieldDirectorValueChanged"));
      Set(tab, "movieInputField", Field(go, "Movie", tab, "InputFieldMovieValueChanged"));
      Set(tab, "yearInputField", Field(go, "Year", tab, "InputFieldYearValueChanged"));
      Set(tab, "producerInputField", Field(go, "Producer", tab, "InputFieldProducerValueChanged"));
      Set(tab, "languageDropdown", Dropdown(go, "Language", tab, "DropdownLanguageValueChanged"));
      Set(tab, "genreDropdown", Dropdown(go, "Genre", tab, "DropdownGenreValueChanged"));
      // Their navigation is set by hand, top to bottom: Tab and Shift+Tab follow it (SongPackageEditor.Update).
      var fields = new[] { "name", "singer", "lyricist", "director", "movie", "year", "producer" }.Select(f => f + "InputField")
        .Concat(new[] { "languageDropdown", "genreDropdown" }).Select(f => (Selectable)Get(tab, f)).ToArray();
      // The nine selectables are the seven input fields in order, then the two dropdowns. For
      // example, i = 0 (name) gets up = null and down = singer, and i = 8 (genre) gets up =
      // language and down = null, so the chain has open ends instead of wrapping around.
      for (var i = 0; i < fields.Length; i++)
        fields[i].navigation = new Navigation
        {
          mode = Navigation.Mode.Explicit, selectOnUp = i > 0 ? fields[i - 1] : null, selectOnDown = i + 1 < fields.Length ? fields[i + 1] : null,
        };
      var newGenreLine = Child(go, "NewGenre");
      // The NewGenre line carries a CanvasGroup, handed to the tab, through which the whole line
      // can be faded or blocked together.
      Set(tab, "newGenreLine", newGenreLine.AddComponent<CanvasGroup>());
      Set(tab, "newGenreInputField", Field(newGenreLine, "NewGenreInput", tab, "InputFieldNewGenreValueChanged"));
      // Premium is built without the Toggle helper, so it gets no Label child. Its listener is
      // added here by hand.
      var premium = Child(go, "Premium").AddComponent<Toggle>();
      premium.onValueChanged.AddPersistentListener(tab, "TogglePremiumValueChanged");
      Set(tab, "premiumToggle", premium);

      var tags = Child(go, "Tags").AddComponent<TagToggleGroup>();
      // With a null target the tag prototype has no click listener. Its CanvasGroup travels with
      // it into every copy made from it.
      var tag = Button(tags.gameObject, "Tag", null, null);
      tag.gameObject.AddComponent<CanvasGroup>();
      Set(tags, "tagPrototype", tag.gameObject);
      Set(tab, "tagsToggleGroup", tags);

      var artwork = Child(go, "Artwork").AddComponent<RawImage>();
      Set(tab, "artworkImage", artwork);
      // NoArtwork sits beside the RawImage, so the tab can show one or the other.
      Set(tab, "emptyArtworkGameObject", Child(go, "NoArtwork"));
      Button(go, "Import Artwork", tab, "ButtonUploadArtwork");
      Button(go, "Delete Artwork", tab, "ButtonDeleteArtwork");
    }

    private static void BuildMidiTab(GameObject pages)
    {
      var tab = Page<MidiTab>(pages, "MidiTab", "midi");
      var go = tab.gameObject;
      // The ScrollRect sits on the page object itself and is given to the tab as its scroller.
      Set(tab, "scroller", go.AddComponent<ScrollRect>());

      // NoMidi and Midi are two alternative button sets. Get Template appears in both and calls
      // ButtonDownloadTemplate either way.
      var empty = Child(go, "NoMidi");
      Button(empty, "Import Midi", tab, "ButtonUploadMidi");
      Button(empty, "Get Template", tab, "ButtonDownloadTemplate");
      Set(tab, "empty", empty);

      var nonEmpty = Child(go, "Midi");
      Button(nonEmpty, "Reimport Midi", tab, "ButtonReuploadMidi");
      Button(nonEmpty, "Export Midi", tab, "ButtonDownloadMidi");
      Button(nonEmpty, "Inspect Midi", tab, "ButtonInspectMidi");
      Button(nonEmpty, "Remove Midi", tab, "ButtonRemoveMidi");
      Button(nonEmpty, "Get Template", tab, "ButtonDownloadTemplate");
      Set(tab, "nonEmpty", nonEmpty);

      var midiEditor = Child(nonEmpty, "MidiEditor").AddComponent<MidiEditor>();
      var me = midiEditor.gameObject;
      // Null target and method mean Field adds no onValueChanged listener, so the tempo reaches
      // MidiEditor only through onEndEdit below.
      var tempo = Field(me, "Tempo", null, null);
      // The tempo is applied when its editing ends (30..300): a value typed digit by digit would be clamped on the way.
      tempo.onEndEdit.AddPersistentListener(midiEditor, "OnInputFieldTempoChanged");
      Set(midiEditor, "tempoInputField", tempo);
      Button(me, "Apply Tempo", midiEditor, "OnButtonApplyTempo");
      // Both time signature dropdowns call the same handler and get fixed option lists. The
      // denominators are 1, 2, 4, 8 and 16.
      Set(midiEditor, "timeSignatureNumeratorDropdown", Dropdown(me, "Time Signature Numerator", midiEditor, "OnDropdownTimeSignatureChanged", TimeSignatureNumerators));
      Set(midiEditor, "timeSignatureDenominatorDropdown", Dropdown(me, "Time Signature Denominator", midiEditor, "OnDropdownTimeSignatureChanged", TimeSignatureDenominators));
      Button(me, "Apply Time Signature", midiEditor, "OnButtonApplyTimeSignature");
      // Unlike the time signature dropdowns, the key signature dropdown gets no options here.
      Set(midiEditor, "keySignatureDropdown", Dropdown(me, "Key Signature", midiEditor, "OnDropDownKeySignatureChanged"));
      Button(me, "Apply Key Signature", midiEditor, "OnButtonApplyKeySignature");
      var readme = Field(me, "Readme", midiEditor, "OnInputFieldReadmeChanged");
      // MultiLineNewline lets Enter insert a line break in the readme instead of ending the edit.
      readme.lineType = InputField.LineType.MultiLineNewline;
      Set(midiEditor, "readmeInputField", readme);
      Set(midiEditor, "preferScoreToggle", Toggle(me, "Prefer Score", midiEditor, "OnTogglePreferScoreChanged"));
      Set(midiEditor, "hideKeyNameToggle", Toggle(me, "Hide Key Name", midiEditor, "OnToggleHideKeyNameChanged"));

      // The channel list's item prototype is built as a child of the list itself.
      var channels = Child(me, "Channels").AddComponent<ChannelList>();
      Set(channels, "itemPrototype", BuildChannelListItem(channels.gameObject));
      Set(midiEditor, "channelProgramList", channels);

      var musicXml = Child(me, "MusicXml").AddComponent<MusicXmlAssignmentList>();
      Set(musicXml, "itemPrototype", BuildMusicXmlAssignmentListItem(musicXml.gameObject));
      Set(midiEditor, "musicXmlAssignmentList", musicXml);

      Set(tab, "midiEditor", midiEditor);
    }

    /// <summary>
    /// Builds one channel row as a child of the list, to be used as its prototype.
    /// </summary>
    private static ChannelListItem BuildChannelListItem(GameObject list)
    {
      var item = Child(list, "Channel").AddComponent<ChannelListItem>();
      var go = item.gameObject;
      Set(item, "channelLabel", Label(go, "Number", ""));
      Set(item, "programDropdown", Dropdown(go, "Program", item, "DropdownProgramChanged"));
      Button(go, "Apply", item, "ButtonApply");

      var notation = Child(go, "Notation").AddComponent<NotationToggle>();
      Set(notation, "canvasGroup", notation.gameObject.AddComponent<CanvasGroup>());
      Set(notation, "notAvailable", Child(notation.gameObject, "NotAvailable"));
      // One ToggleButton per notation, each calling ButtonPress with its index. For example,
      // "None" passes 0 and "VoiceB" passes 8, so the order of Notations is the meaning of each
      // index.
      var buttons = new ToggleButton[Notations.Length];
      for (var i = 0; i < Notations.Length; i++)
        buttons[i] = Button<ToggleButton>(notation.gameObject, Notations[i], notation, "ButtonPress", i);
      Set(notation, "buttons", buttons);
      Set(item, "notationToggle", notation);

      // true and false are boxed, non-null arguments, so Button takes its argument branch and both
      // buttons call ButtonOctave with their fixed value.
      Button(go, "Octave Up", item, "ButtonOctave", true);
      Button(go, "Octave Down", item, "ButtonOctave", false);
      Set(item, "tabTransposeInputField", Field(go, "Tab Transpose", item, "OnInputTabTransposeChanged"));
      Set(item, "channelLabelInputField", Field(go, "Label", item, "OnChannelLabelChanged"));
      return item;
    }

    private static MusicXmlAssignmentListItem BuildMusicXmlAssignmentListItem(GameObject list)
    {
      var item = Child(list, "Channel").AddComponent<MusicXmlAssignmentListItem>();
      var go = item.gameObject;
      Set(item, "channelLabel", Label(go, "Channel", ""));
      // Two selectors are built, "Score" with score = true and "Tab" with score = false. The flag
      // also picks which item field, scoreSelector or tabSelector, receives each one.
      foreach (var (name, score) in new[] { ("Score", true), ("Tab", false) })
      {
        var selector = Child(go, name).AddComponent<MusicXmlPartSelector>();
        Set(selector, "dropdown", Dropdown(selector.gameObject, "Part", selector, "OnDropdownValueChanged"));
        Set(selector, "score", score);
        Set(item, score ? "scoreSelector" : "tabSelector", selector);
      }
      return item;
    }

    private static void BuildPreviewTab(GameObject pages)
    {
      var tab = Page<PreviewTab>(pages, "PreviewTab", "preview");
      var go = tab.gameObject;
      // The preview tab gets the player's prefab from PlayerScene. The stretched Player child is
      // the container it is placed in.
      Set(tab, "songPackagePlayerPrefab", PlayerScene.Prefab());
      var player = Child(go, "Player");
      PlayerScene.Stretch(player.transform);
      Set(tab, "songPackagePlayerContainer", player.transform);
      Set(tab, "themeColor", new Color(0.91f, 0.36f, 0.18f, 1f));
      // The Text is on the same object as UsedVoicesLabel and is given to it as its label.
      var voices = Child(go, "UsedVoices").AddComponent<UsedVoicesLabel>();
      // Shown once a song is loaded.
      voices.gameObject.SetActive(false);
      Set(voices, "label", voices.gameObject.AddComponent<Text>());
      Set(tab, "usedVoicesLabel", voices);
    }

    private static void BuildValidateTab(GameObject pages)
    {
      var tab = Page<ValidateTab>(pages, "ValidateTab", "validate");
      var go = tab.gameObject;
      Set(tab, "scroller", go.AddComponent<ScrollRect>());
      // Only the GameObject is stored, so the tab shows or hides the message as a whole.
      Set(tab, "congratsMessage", Label(go, "Congratulations", "The song package is complete.").gameObject);
      var list = Child(go, "Findings").AddComponent<ValidateList>();
      // The findings list's prototype is a bare Text child named Finding.
      Set(list, "itemPrototype", Label(list.gameObject, "Finding", ""));
      Set(tab, "validateList", list);
    }

    private static MessageBox BuildMessageBox(GameObject root)
    {
      var box = Child(root, "MessageBox").AddComponent<MessageBox>();
      var go = box.gameObject;
      Set(box, "titleLabel", Label(go, "Title", ""));
      Set(box, "subtitleLabel", Label(go, "Subtitle", ""));
      Set(box, "contentLabel", Label(go, "Content", ""));
      Set(box, "inputField", Field(go, "Input", box, "InputFieldValueChanged"));
      Set(box, "footerLabel", Label(go, "Footer", ""));
      var yes = Button(go, "Yes", box, "ButtonYes");
      Set(box, "yesButton", yes.gameObject);
      // The button object has no Text of its own, so the search finds its "Label" child. true
      // includes it even while inactive.
      Set(box, "yesLabel", yes.GetComponentInChildren<Text>(true));
      var no = Button(go, "No", box, "ButtonNo");
      Set(box, "noButton", no.gameObject);
      Set(box, "noLabel", no.GetComponentInChildren<Text>(true));
      return box;
    }

    // ------------------------------------------------------------------ widgets

    private static GameObject Child(GameObject parent, string name)
    {
      // A RectTransform is given at creation so UI components and Stretch can lay the object out.
      var go = new GameObject(name, typeof(RectTransform));
      // false keeps the new object's local position, rotation and scale instead of recomputing
      // them to hold a world position.
      go.transform.SetParent(parent.transform, false);
      return go;
    }

    private static Text Label(GameObject parent, string name, string text)
    {
      var label = Child(parent, name).AddComponent<Text>();
      label.text = text;
      return label;
    }

    /// <summary>A button named after its label, whose click calls target.method (with the fixed argument when one is given).</summary>
    private static Button Button(GameObject parent, string label, Object target, string method, object argument = null) =>
      Button<Button>(parent, label, target, method, argument);

    private static T Button<T>(GameObject parent, string label, Object target, string method, object argument = null) where T : Button
    {
      // The child is named after the label, which also becomes the text of its "Label" child.
      var button = Child(parent, label).AddComponent<T>();
      Label(button.gameObject, "Label", label);
      // A null target adds no listener at all. With a target, a null argument wires a no-argument
      // call and any other value, including false or 0, wires a call with that fixed argument.
      if (target != null && argument == null) button.onClick.AddPersistentListener(target, method);
      else if (target != null) button.onClick.AddPersistentListener(target, method, argument);
      return button;
    }

    private static InputField Field(GameObject parent, string name, Object target, string method)
    {
      // The editor's input fields are 003's CustomInputField (Escape drops the focus, a double click selects a word).
      var field = Child(parent, name).AddComponent<CustomInputField>();
      // The "Text" child is the field's textComponent, which displays what is typed.
      field.textComponent = Label(field.gameObject, "Text", "");
      if (target != null) field.onValueChanged.AddPersistentListener(target, method);
      return field;
    }

    private static Dropdown Dropdown(GameObject parent, string name, Object target, string method, string[] options = null)
    {
      var dropdown = Child(parent, name).AddComponent<Dropdown>();
      dropdown.captionText = Label(dropdown.gameObject, "Label", "");
      // Options are appended in array order, and onValueChanged reports an index into them. For
      // example, 2 on the denominator dropdown means "4".
      if (options != null) dropdown.AddOptions(options.ToList());
      dropdown.onValueChanged.AddPersistentListener(target, method);
      return dropdown;
    }

    /// <summary>
    /// The toggle's label text is its own name, so "Prefer Score" is both the object name and the
    /// visible text.
    /// </summary>
    private static Toggle Toggle(GameObject parent, string name, Object target, string method)
    {
      var toggle = Child(parent, name).AddComponent<Toggle>();
      Label(toggle.gameObject, "Label", name);
      toggle.onValueChanged.AddPersistentListener(target, method);
      return toggle;
    }

    private static StringListAsset List(params string[] values)
    {
      // CreateInstance makes the asset in memory only. Its Values are a new list copied from the
      // arguments.
      var asset = ScriptableObject.CreateInstance<StringListAsset>();
      asset.Values = values.ToList();
      return asset;
    }
  }
}
