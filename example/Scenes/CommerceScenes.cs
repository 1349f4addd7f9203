// The scenes of the studio's screens (001): CommerceMain (Commerce, the session, message box, terms, splash and waiting screens),
// CommerceLogin (LoginController and its tabs) and CommerceHome (HomeController, its navigator and the home tabs). Each builder
// makes what a scene file holds and code can't make: the objects and components, the widgets each field points at, templates of
// list rows, values set in the Inspector and the children that code looks up by GetComponentsInChildren. Fields left empty in the
// Inspector are set to a missing reference (None); the engine's loader fills the rest.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Component_Commerce;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Example.Inspector;

namespace Example
{
  /// <summary>
  /// Field names given to Set, Get and Wire are private serialized field names written as strings,
  /// so the compiler does not catch a renamed field; method names go through nameof and are
  /// checked.
  /// </summary>
  public static class CommerceScenes
  {
    /// <summary>
    /// Each name is both a scene's name and the key its builder is registered under.
    /// </summary>
    public const string Main = "CommerceMain";
    public const string Login = "CommerceLogin";
    public const string Home = "CommerceHome";

    /// <summary>
    /// Maps each scene name to its builder; a builder runs only when SceneBuilders calls it.
    /// </summary>
    public static void Register()
    {
      SceneBuilders.Register(Main, BuildMain);
      SceneBuilders.Register(Login, BuildLogin);
      SceneBuilders.Register(Home, BuildHome);
    }

    // ------------------------------------------------------------------ CommerceMain

    private static void BuildMain()
    {
      // Root gives the object a Canvas, and every widget below is placed under it.
      var root = Root("Commerce");
      var commerce = root.AddComponent<Commerce>();
      root.AddComponent<CoroutineManager>();
      // The EventSystem and StandaloneInputModule share one object; without them the scene's UI
      // would get no pointer or keyboard input.
      Child(root.transform, "EventSystem").AddComponent<EventSystem>().gameObject.AddComponent<StandaloneInputModule>();

      var splash = Add<SplashScreen>(root.transform, "Splash");
      splash.Duration = 1f;
      // The title's text is set here, and the theme component receives the PROJECT_NAME key for
      // this label.
      Theme(Label(splash.transform, "Title", "Project name"), CommerceVariableKey.PROJECT_NAME);

      var session = Add<SessionController>(root.transform, "Session");
      // The model field is left empty, as an unset Inspector field would be.
      Set(session, "model", None<Model>());

      var debugHelper = Add<DebugHelper>(root.transform, "DebugHelper");
      Own(debugHelper);

      var terms = Add<TermsPopup>(root.transform, "Terms");
      // Set comes before Own on purpose. Own tests the field with an object comparison, and the
      // destroyed object from None is a non-null reference, so Own leaves terms empty instead of
      // making a Terms child.
      Set(terms, "terms", None<Terms>());
      Own(terms);

      // Commerce is never passed to Own, so only the fields set here are filled; the home and
      // login controllers are built in the other two scenes and stay empty here.
      Set(commerce, "homeController", None<HomeController>());
      Set(commerce, "loginController", None<LoginController>());
      Set(commerce, "debugHelper", debugHelper);
      Set(commerce, "messageBox", MessageBox(root.transform));
      Set(commerce, "session", session);
      Set(commerce, "splashscreen", splash);
      // Wire reads the button Own created for buttonAccept, so it has to come after Own(terms).
      Wire(terms, "buttonAccept", nameof(TermsPopup.ButtonAgree));
      Set(commerce, "termsPopup", terms);
      Set(commerce, "waiting", Add<Waiting>(root.transform, "Waiting"));
    }

    private static MessageBox MessageBox(Transform parent)
    {
      var box = Add<MessageBox>(parent, "MessageBox");
      // windowRect and the two buttons and labels are set before Own, so Own does not make second
      // children for them.
      Set(box, "windowRect", (RectTransform)Child(box.transform, "Window").transform);
      var yes = TextButton(box.transform, "YesButton", out var yesLabel);
      yes.onClick.AddPersistentListener(box, nameof(Component_Commerce.MessageBox.ButtonYes));
      Set(box, "yesButton", yes.gameObject);
      Set(box, "yesLabel", yesLabel);
      var no = TextButton(box.transform, "NoButton", out var noLabel);
      no.onClick.AddPersistentListener(box, nameof(Component_Commerce.MessageBox.ButtonNo));
      Set(box, "noButton", no.gameObject);
      Set(box, "noLabel", noLabel);
      Own(box);
      return box;
    }

    // ------------------------------------------------------------------ CommerceLogin

    private static void BuildLogin()
    {
      var root = Root("Login");
      root.AddComponent<LoginController>();

      var login = Add<LoginTab>(root.transform, "LoginTab");
      Own(login);
      // The fields stand one under the other, so Tab (the next selectable down) goes from the e-mail field to the password field.
      login.gameObject.AddComponent<VerticalLayoutGroup>();
      var register = Add<RegisterTab>(root.transform, "RegisterTab");
      Own(register);
      // This submit button is added after Own and no field points at it; only its listener ties it
      // to ButtonSubmit.
      TextButton(register.transform, "SubmitButton", out _).onClick.AddPersistentListener(register, nameof(RegisterTab.ButtonSubmit));
      var congrats = Add<CongratsTab>(root.transform, "CongratsTab");
      Own(congrats);
      Wire(congrats, "continueButton", nameof(CongratsTab.ButtonContinue));
      var pending = Add<PendingTab>(root.transform, "PendingTab");
      Own(pending);
      Wire(pending, "okButton", nameof(PendingTab.ButtonOK));
      // Runs last so it reaches every InputFieldWithError that Own created under any tab.
      HideWarnings(root);
    }

    /// <summary>The fields' warning marks and error texts start hidden.</summary>
    private static void HideWarnings(GameObject root)
    {
      // The true argument includes inactive children. Every field found must already have warning
      // and errorLabel filled, as Own does.
      foreach (var field in root.GetComponentsInChildren<InputFieldWithError>(true))
      {
        ((GameObject)Get(field, "warning")).SetActive(false);
        ((Text)Get(field, "errorLabel")).gameObject.SetActive(false);
      }
    }

    // ------------------------------------------------------------------ CommerceHome

    private static readonly string[] NavigatorTabs =
    {
      HomeController.RequestsKey, HomeController.ContentsKey, HomeController.ClassesKey, HomeController.NotificationsKey,
      HomeController.StatsKey, HomeController.HelpKey, HomeController.ProfileKey
    };

    private static void BuildHome()
    {
      var root = Root("Home");
      var home = root.AddComponent<HomeController>();
      // The navigator is built before the tabs, but it refers to them only by key.
      Set(home, "navigator", Navigator(root.transform));

      // Requests
      var requests = Add<RequestsTab>(root.transform, HomeController.RequestsKey);
      ScrollController(requests.gameObject);
      Set(requests, "tableDataGroup", Table(requests.transform, "Requests", TableAdapterType.RequestInstance));

      // Contents: the lists by state, a new song request, similar requests
      var contents = Add<ContentsTab>(root.transform, HomeController.ContentsKey);
      Theme(Label(contents.transform, "Title", "Your {pluralcommerce}"), CommerceVariableKey.PLURAL_CONTENT_NAME);
      var selection = SubPanel<ContentsSelectionPanel, ContentsTab.TabSubPanelState>(contents.transform, "Selection", ContentsTab.TabSubPanelState.SELECTION_PANEL);
      ScrollController(selection.gameObject);
      Set(selection, "tableDataGroupList", new List<TableDataGroup>
      {
        Table(selection.transform, "Working", TableAdapterType.WorkingInstace, "Delete"),
        Table(selection.transform, "To approve", TableAdapterType.ReviewInstance, "Delete"),
        Table(selection.transform, "Approved", TableAdapterType.ApprovedInstance, "Delete", "publish"),
        Table(selection.transform, "Albums in progress", TableAdapterType.WorkingCollection),
        Table(selection.transform, "Published albums", TableAdapterType.PublishedCollection),
      });
      var newContent = SubPanel<NewContentPanel, ContentsTab.TabSubPanelState>(contents.transform, "NewContent", ContentsTab.TabSubPanelState.REQUESTING_PANEL);
      Set(newContent, "contentMusicDirectorLabel", Label(newContent.transform, "MusicDirectorLabel", "Music director"));
      Set(newContent, "contentAlbumNameLabel", Label(newContent.transform, "AlbumLabel", "Album"));
      Set(newContent, "contentMovieLabel", Label(newContent.transform, "MovieLabel", "Movie"));
      Set(newContent, "labelInfo", Label(newContent.transform, "Info", "** fill the album or the movie"));
      Own(newContent);
      Wire(newContent, "submitButton", nameof(NewContentPanel.TryToCreateNewContent));
      var similar = SubPanel<SimilarContentsPanel, ContentsTab.TabSubPanelState>(contents.transform, "Similar", ContentsTab.TabSubPanelState.SIMILAR_CONTENT_PANEL);
      ScrollController(similar.gameObject);
      Set(similar, "similarRequestsGroup", Table(similar.transform, "Similar requests", TableAdapterType.SimilarRequests));

      // Edit: a song in the host's editor, or an album with its tracks
      var edit = Add<EditTab>(root.transform, HomeController.EditKey);
      var contentEdit = SubPanel<ContentEditTab, EditTab.TabSubPanelState>(edit.transform, "ContentEdit", EditTab.TabSubPanelState.CONTENT_EDITION_PANEL);
      Own(contentEdit);
      Wire(contentEdit, "submitButton", nameof(ContentEditTab.SubmitEditingContent));
      Wire(contentEdit, "saveButton", nameof(ContentEditTab.SaveCurrentEdition));
      var collectionEdit = SubPanel<CollectionEditTab, EditTab.TabSubPanelState>(edit.transform, "CollectionEdit", EditTab.TabSubPanelState.COLLECTION_EDITION_PANEL);
      var collection = CollectionEditor(collectionEdit.transform);
      Set(collectionEdit, "collectionContent", collection.gameObject);
      Set(collectionEdit, "collectionEditTab", collection);
      Own(collectionEdit);

      // Classes (teachers)
      var classes = Add<ClassesTab>(root.transform, HomeController.ClassesKey);
      ClassesTree(classes);

      // Notifications
      var notifications = Add<NotificationsTab>(root.transform, HomeController.NotificationsKey);
      var notificationItem = Add<NotificationItem>(notifications.transform, "ItemPrototype");
      Layout(notificationItem.gameObject, 60);
      var messageLabel = Label(notificationItem.transform, "Message", "");
      var timeLabel = Label(notificationItem.transform, "Time", "");
      Set(notificationItem, "messageLabel", messageLabel);
      Set(notificationItem, "timeLabel", timeLabel);
      // Every object made by Child has a RectTransform, so these casts of the label transforms
      // hold.
      Set(notificationItem, "MessageRectTransform", (RectTransform)messageLabel.transform);
      Set(notificationItem, "TimeRectTransform", (RectTransform)timeLabel.transform);
      Set(notificationItem, "TextBuffer", new RectOffset(8, 8, 8, 8));
      Own(notificationItem);
      Set(notifications, "itemPrototype", notificationItem);
      // The scroll controller for the list lives on its own List child, not on the tab.
      Set(notifications, "scrollController", ScrollController(Child(notifications.transform, "List")));
      Own(notifications);

      // Stats
      var stats = Add<StatsTab>(root.transform, HomeController.StatsKey);
      // If GetEnhancedScroller returns the scroller set in ScrollController, the ScrollRect found
      // is the one Scroll added to that same Scroller object.
      Set(stats, "scroller", ScrollController(stats.gameObject).GetEnhancedScroller().GetComponent<ScrollRect>());
      Set(stats, "monthTable", Table(stats.transform, "This month", TableAdapterType.SalesMonthTableInstance));
      Set(stats, "paymentsTable", Table(stats.transform, "Payments", TableAdapterType.PaymentsTableInstance));
      var salesWidget = Add<SalesWidget>(stats.transform, "Sales");
      var month = Add<SalesWidgetItem>(salesWidget.transform, "MonthPrototype");
      Set(month, "offColor", new Color(0.6f, 0.6f, 0.6f, 1f));
      Set(month, "onColor", new Color(0.1f, 0.5f, 0.9f, 1f));
      Own(month);
      // The listener goes on the first Button anywhere under the template, inactive ones included,
      // so Own must already have made one.
      month.GetComponentInChildren<Button>(true).onClick.AddPersistentListener(month, nameof(SalesWidgetItem.ButtonClicked));
      Set(salesWidget, "itemPrototype", month);
      Own(salesWidget);
      Wire(salesWidget, "previousYearButton", nameof(SalesWidget.ButtonPreviousYear));
      Wire(salesWidget, "nextYearButton", nameof(SalesWidget.ButtonNextYear));
      Set(stats, "salesWidget", salesWidget);
      Own(stats);

      // Help
      var help = Add<HelpTab>(root.transform, HomeController.HelpKey);
      var helpList = Add<HelpList>(help.transform, "Questions");
      var helpItem = Add<HelpItem>(helpList.transform, "ItemPrototype");
      Own(helpItem);
      Set(helpList, "prototypeItem", helpItem);
      Set(help, "helpList", helpList);
      Own(help);

      // Profile
      var profile = Add<ProfileTab>(root.transform, HomeController.ProfileKey);
      Own(profile);
      Wire(profile, "changePasswordButton", nameof(ProfileTab.ButtonChangePassword));
      // Only the method's name is used: both new-password fields and the current-password field
      // call it on every edit.
      var passwordChanged = profile.GetType().GetMethod(nameof(ProfileTab.InputFieldAnyPasswordChanged));
      foreach (var field in new[] { "newPasswordInputField1", "newPasswordInputField2" })
        ((InputField)Get(profile, field)).onValueChanged.AddPersistentListener(profile, passwordChanged.Name);
      ((InputFieldWithError)Get(profile, "currentPasswordInputField")).InputField.onValueChanged.AddPersistentListener(profile, passwordChanged.Name);
      // Covers the whole home root after every tab's Own, so each error field in any tab starts
      // with its warnings hidden.
      HideWarnings(root);
    }

    private static HomeNavigator Navigator(Transform parent)
    {
      var navigator = Add<HomeNavigator>(parent, "Navigator");
      var buttons = new List<HomeNavigatorButton>();
      foreach (var tab in NavigatorTabs)
      {
        // There is one button per NavigatorTabs entry; EditKey is not listed, so the edit tab gets
        // no navigator button.
        var button = Add<HomeNavigatorButton>(navigator.transform, tab + "Button");
        Set(button, "tabID", tab);
        // Each state has its own child with a CanvasGroup and a label whose text is the tab key.
        var off = Child(button.transform, "Off").AddComponent<CanvasGroup>();
        var on = Child(button.transform, "On").AddComponent<CanvasGroup>();
        Set(button, "canvasGroupOff", off);
        Set(button, "canvasGroupOn", on);
        Set(button, "labelOff", Label(off.transform, "Label", tab));
        Set(button, "labelOn", Label(on.transform, "Label", tab));
        button.gameObject.AddComponent<Button>().onClick.AddPersistentListener(button, nameof(HomeNavigatorButton.ButtonClick));
        buttons.Add(button);
      }
      Set(navigator, "buttons", buttons.ToArray());
      // This is the profile tab's button only because ProfileKey is the last entry in
      // NavigatorTabs.
      Set(navigator, "profileButton", buttons.Last());
      // Own runs after the Sets, so it fills only the navigator fields still empty; array fields
      // get nothing from Make.
      Own(navigator);
      return navigator;
    }

    private static CollectionTabController CollectionEditor(Transform parent)
    {
      var controller = Add<CollectionTabController>(parent, "Collection");
      Set(controller, "colorOn", new Color(0.1f, 0.5f, 0.9f, 1f));
      Set(controller, "colorOff", new Color(0.3f, 0.3f, 0.3f, 1f));

      var metadata = SubPanel<CollectionMetadataTab, CollectionTabController.TabSubPanelCollectionState>(controller.transform, "Metadata",
        CollectionTabController.TabSubPanelCollectionState.METADATA_PANEL);
      Own(metadata);
      // Saved hidden in the scene, as the tab hides it: its dropdowns start (and show their first option) once it is first shown.
      metadata.gameObject.SetActive(false);
      Set(controller, "metadataTab", metadata);

      var tracks = SubPanel<CollectionTracksTab, CollectionTabController.TabSubPanelCollectionState>(controller.transform, "Tracks",
        CollectionTabController.TabSubPanelCollectionState.TRACKS_PANEL);
      // The track list scrolls inside its own TrackList child, and the drag manager below gets the
      // same controller.
      var tracksScroll = ScrollController(Child(tracks.transform, "TrackList"));
      Set(tracks, "scroll", tracksScroll);
      var dropArea = Add<DraggableDropArea>(tracks.transform, "DropArea");
      Own(dropArea);
      Set(tracks, "draggableDropArea", dropArea);
      var dragManager = Add<DraggableItemsManager>(tracks.transform, "DragManager");
      // The drop area is shared: the tracks tab and the drag manager point at one object.
      Set(dragManager, "draggableDropArea", dropArea);
      Set(dragManager, "scroller", tracksScroll);
      Set(tracks, "draggableManager", dragManager);

      var trackRow = Add<TrackDataItem>(tracks.transform, "TrackPrototype");
      // DraggableItem goes on the row template itself, next to TrackDataItem.
      trackRow.gameObject.AddComponent<DraggableItem>();
      Set(trackRow, "layoutElement", Layout(trackRow.gameObject, 40));
      Set(trackRow, "backgroundSelection", trackRow.GetComponent<CanvasGroup>());
      Own(trackRow);
      // Each action string is both the button's name and the TrackDataItem method its listener
      // calls.
      foreach (var action in new[] { nameof(TrackDataItem.ChooseTrackButton), nameof(TrackDataItem.DeleteTrack), nameof(TrackDataItem.RemoveSong), nameof(TrackDataItem.EditTrack) })
        TextButton(trackRow.transform, action, out _).onClick.AddPersistentListener(trackRow, action);
      trackRow.gameObject.SetActive(false);
      Set(tracks, "trackEmptyPrototype", trackRow);

      var panels = Add<CollectionTracksTabController>(tracks.transform, "TracksPanels");
      // No field here holds the AddTracks panel.
      SubPanel<CollectionAddTracksPanel, CollectionTracksTabController.TabSubPanelCollectionTracksState>(panels.transform, "AddTracks",
        CollectionTracksTabController.TabSubPanelCollectionTracksState.ADD_TRACKS_PANEL);
      var pick = SubPanel<CollectionPickSongsPanel, CollectionTracksTabController.TabSubPanelCollectionTracksState>(panels.transform, "PickSongs",
        CollectionTracksTabController.TabSubPanelCollectionTracksState.PICK_SONGS_PANEL);
      Set(pick, "tableScroll", ScrollController(pick.gameObject));
      Set(pick, "tableDataGroup", Table(pick.transform, "Approved songs", TableAdapterType.ChooseSongsCollection));
      Set(tracks, "pickTrackPanel", pick);
      Set(tracks, "tracksSubPanelController", panels);
      Own(tracks);
      Set(controller, "tracksTab", tracks);

      Own(controller);
      return controller;
    }

    private static void ClassesTree(ClassesTab classes)
    {
      var tree = Add<TreeClassController>(classes.transform, "Tree");
      var editors = Add<TreeEditor>(classes.transform, "Editors");
      var status = Add<ClassesEditorStatusDisplay>(classes.transform, "Status");
      Own(status);

      var row = Add<TreeButtonData>(tree.transform, "RowPrototype");
      row.gameObject.AddComponent<Draggable>();
      row.GetComponent<LayoutElement>().preferredHeight = 32;
      // Own fills selectButton and collapseButton, which the next two lines read back, so it has
      // to come first.
      Own(row);
      ((Button)Get(row, "selectButton")).onClick.AddPersistentListener(row, nameof(TreeButtonData.ButtonSelect));
      ((Button)Get(row, "collapseButton")).onClick.AddPersistentListener(row, nameof(TreeButtonData.ButtonCollapse));

      Set(tree, "studioScrollController", ScrollController(Child(tree.transform, "List")));
      Set(tree, "buttonTree", row);
      Set(tree, "treeEditor", editors);
      Set(tree, "classesEditorStatusDisplay", status);

      // Saved hidden, as the tree opens it once it has a class to show (the other editor is hidden by the tree's Initialize).
      var classEditor = ClassesEditor(editors.transform, "ClassEditor");
      classEditor.gameObject.SetActive(false);
      Set(editors, "classEditor", classEditor);
      // The node editor is a second ClassesEditor and stays active.
      Set(editors, "othersEditor", ClassesEditor(editors.transform, "NodeEditor"));

      Set(classes, "treeClassController", tree);
      Set(classes, "treeEditor", editors);
    }

    private static ClassesEditor ClassesEditor(Transform parent, string name)
    {
      var editor = Add<ClassesEditor>(parent, name);
      var difficulty = Dropdown(editor.transform, "Difficulty");
      // Three fixed options at indexes 0, 1 and 2.
      difficulty.AddOptions(new List<string> { "Beginner", "Intermediate", "Advanced" });
      Set(editor, "difficultyDropdown", difficulty);
      Set(editor, "pickSongAutocomplete", Autocomplete(editor.transform, "PickSong"));
      // defaultThumbnail gets a blank 256 by 256 texture made in memory, named logo256.
      var thumbnail = new Texture2D(256, 256);
      thumbnail.name = "logo256";
      Set(editor, "defaultThumbnail", thumbnail);
      Own(editor);
      // The Get inside Wire relies on the deleteButton that Own has just made.
      Wire(editor, "deleteButton", nameof(Component_Commerce.ClassesEditor.DeleteNode));
      return editor;
    }

    /// <summary>The autocomplete's field is a child it looks up. The field looks up the item of each row it makes from the template
    /// before showing it, so the rows' list is active, beside the window frame that opening and closing shows and hides, and the
    /// template is an active object under a hidden holder.</summary>
    private static AutocompleteData Autocomplete(Transform parent, string name)
    {
      var data = Add<AutocompleteData>(parent, name);
      var field = Add<AutocompleteDropdownField>(data.transform, "Field");
      var input = Input<AutocompleteInputField>(field.transform, "Input");
      input.onValueChanged.AddPersistentListener(field, nameof(AutocompleteDropdownField.OnValueChange));
      Set(field, "inputField", input);
      var window = Child(field.transform, "Window");
      var scroll = Scroll(field.transform, "Scroll");
      Set(field, "dropdownWindow", window);
      Set(field, "itemsScroller", scroll);
      Set(field, "contentArea", scroll.content);
      // Rows stack vertically inside the content through the layout group.
      scroll.content.gameObject.AddComponent<VerticalLayoutGroup>();
      var templates = Child(field.transform, "Templates");
      templates.SetActive(false);
      var item = Add<AutocompleteTextItem>(templates.transform, "ItemTemplate");
      item.gameObject.AddComponent<Button>();
      Set(item, "itemTextLabel", Label(item.transform, "Label", ""));
      // The template is stored as its Transform, not as the item component.
      Set(field, "itemTemplate", item.transform);
      // Only the field is passed to Own; any empty fields of the AutocompleteData stay empty.
      Own(field);
      return data;
    }

    // ------------------------------------------------------------------ tables and lists

    /// <summary>
    /// A table of rows that the adapter of the given type fills: its hidden templates (header with a column button, row with a
    /// column label, empty message) and, on each row, a button per custom action.
    /// </summary>
    private static TableDataGroup Table(Transform parent, string title, TableAdapterType type, params string[] rowActions)
    {
      // The title only names the object, so Working becomes WorkingTable. Table never calls Own on
      // the table or its templates, so every field they need is set here by hand.
      var table = Add<TableDataGroup>(parent, title + "Table");
      Set(table, "tableAdapterType", type);

      // No spacer, title or button rows.
      Set(table, "emptySpaceItem", None<ScrollObject>());
      Set(table, "titleItem", None<TableViewTitle>());
      Set(table, "buttonObject", None<ScrollObject>());

      var message = Add<TableViewMessage>(table.transform, "EmptyMessage");
      message.gameObject.AddComponent<Text>().text = "Nothing here yet";
      Layout(message.gameObject, 40);
      Set(table, "emptyMessage", message);

      var header = Add<TableViewHeader>(table.transform, "Header");
      Layout(header.gameObject, 30);
      header.gameObject.AddComponent<HorizontalLayoutGroup>();
      var column = Add<TableViewHeaderButton>(header.transform, "ColumnPrototype");
      column.gameObject.AddComponent<Button>().onClick.AddPersistentListener(column, nameof(TableViewHeaderButton.ButtonClick));
      Set(column, "layoutElement", column.gameObject.AddComponent<LayoutElement>());
      Set(column, "layoutGroup", column.gameObject.AddComponent<HorizontalLayoutGroup>());
      Own(column);
      Set(header, "prototypeButton", column);

      var row = Add<TableViewItem>(table.transform, "RowPrototype");
      Layout(row.gameObject, 40);
      row.gameObject.AddComponent<HorizontalLayoutGroup>();
      var background = row.gameObject.AddComponent<Button>();
      background.onClick.AddPersistentListener(row, nameof(TableViewItem.ButtonSelect));
      Set(row, "backgroundButton", background);
      var cell = Add<TableViewItemLabel>(row.transform, "CellPrototype");
      Set(cell, "label", cell.gameObject.AddComponent<Text>());
      Set(cell, "layoutElement", cell.gameObject.AddComponent<LayoutElement>());
      Set(row, "prototypeLabel", cell);
      Set(row, "highlightCanvasGroup", Child(row.transform, "Highlight").AddComponent<CanvasGroup>());
      // Each custom action adds a button named action + Button whose listener calls CustomAction
      // with the action string. For example, the Approved table gets DeleteButton and
      // publishButton.
      foreach (var action in rowActions)
        TextButton(row.transform, action + "Button", out _).onClick.AddPersistentListener(row, nameof(TableViewItem.CustomAction), action);
      Set(table, "prototypeItem", row);

      return table;
    }

    /// <summary>A StudioScrollController on the object, over a scroller of its own.</summary>
    private static StudioScrollController ScrollController(GameObject go)
    {
      // The controller goes on the given object itself, while the EnhancedScroller sits on a
      // Scroller child beside the ScrollRect that Scroll puts there.
      var controller = go.AddComponent<StudioScrollController>();
      var scroll = Scroll(go.transform, "Scroller");
      Set(controller, "scroller", scroll.gameObject.AddComponent<EnhancedScroller>());
      return controller;
    }

    /// <summary>
    /// The viewport goes under the ScrollRect and the content under the viewport; both get
    /// RectTransforms from Child, so the casts hold.
    /// </summary>
    private static ScrollRect Scroll(Transform parent, string name)
    {
      var scroll = Add<ScrollRect>(parent, name);
      var viewport = Child(scroll.transform, "Viewport");
      var content = Child(viewport.transform, "Content");
      scroll.viewport = (RectTransform)viewport.transform;
      scroll.content = (RectTransform)content.transform;
      return scroll;
    }

    // ------------------------------------------------------------------ widgets

    private static GameObject Root(string name)
    {
      // Roots are made with a RectTransform, like every Child, plus a Canvas for the widgets
      // below.
      var root = new GameObject(name, typeof(RectTransform));
      root.AddComponent<Canvas>();
      return root;
    }

    private static GameObject Child(Transform parent, string name)
    {
      var go = new GameObject(name, typeof(RectTransform));
      // With false, the local values are kept rather than the world position, so the new object
      // sits at its parent's origin.
      go.transform.SetParent(parent, false);
      return go;
    }

    /// <summary>
    /// Every Add makes a new child object, so no two components built here share an object.
    /// </summary>
    private static T Add<T>(Transform parent, string name) where T : Component => Child(parent, name).AddComponent<T>();

    private static T SubPanel<T, TState>(Transform parent, string name, TState state) where T : HomeTabSubPanel<TState>
    {
      var panel = Add<T>(parent, name);
      // The state is written to the SubPanelType field by name. The HomeTabSubPanel<TState>
      // constraint ties T to TState, so a panel cannot be given another tab's state type.
      Set(panel, "SubPanelType", state);
      return panel;
    }

    /// <summary>
    /// Returns the LayoutElement so callers can store it in a field, as the track row's
    /// layoutElement is.
    /// </summary>
    private static LayoutElement Layout(GameObject go, float height)
    {
      var layout = go.GetComponent<LayoutElement>() ?? go.AddComponent<LayoutElement>();
      layout.preferredHeight = height;
      return layout;
    }

    private static Text Label(Transform parent, string name, string text)
    {
      var label = Add<Text>(parent, name);
      label.text = text;
      return label;
    }

    private static Button TextButton(Transform parent, string name, out Text label)
    {
      var button = Add<Button>(parent, name);
      // The Image gives the button a graphic, and the label's text is the button's own name, such
      // as SubmitButton.
      button.gameObject.AddComponent<Image>();
      label = Label(button.transform, "Label", name);
      return button;
    }

    /// <summary>The screens' input fields are 001's CustomInputField (Escape drops the focus, a double click selects a word).</summary>
    private static InputField Input(Transform parent, string name) => Input<CustomInputField>(parent, name);

    /// <summary>
    /// Used for both plain and autocomplete fields: the Text child becomes textComponent, which
    /// shows what is typed.
    /// </summary>
    private static T Input<T>(Transform parent, string name) where T : InputField
    {
      var input = Add<T>(parent, name);
      var text = Label(input.transform, "Text", "");
      text.gameObject.AddComponent<LayoutElement>();
      input.textComponent = text;
      return input;
    }

    private static Dropdown Dropdown(Transform parent, string name)
    {
      var dropdown = Add<Dropdown>(parent, name);
      // Only the caption is set; callers add the options.
      dropdown.captionText = Label(dropdown.transform, "Caption", "");
      return dropdown;
    }

    private static void Theme(Text label, params CommerceVariableKey[] keys)
    {
      // Keys are appended, so one label can carry several.
      label.gameObject.AddComponent<CommerceThemeGameObject>().CommerceVariableKeys.AddRange(keys);
    }

    // ------------------------------------------------------------------ fields

    /// <summary>What an empty reference field in the Inspector holds: an object of the type that is already gone (== null).</summary>
    private static T None<T>() where T : UnityEngine.Object
    {
      UnityEngine.Object made;
      // Each branch makes a real instance of T: ScriptableObject through CreateInstance, a
      // component on a throwaway object, anything else through a non-public constructor.
      if (typeof(ScriptableObject).IsAssignableFrom(typeof(T))) made = ScriptableObject.CreateInstance(typeof(T));
      else if (typeof(Component).IsAssignableFrom(typeof(T))) made = new GameObject("(none)").AddComponent(typeof(T));
      else made = (T)Activator.CreateInstance(typeof(T), true);
      // For a component the whole holder object is destroyed. The C# reference survives, so
      // Unity's == reports it as null while an object comparison does not.
      UnityEngine.Object.DestroyImmediate(made is Component c ? c.gameObject : made);
      return (T)made;
    }

    /// <summary>The button a field points at calls that method of the component when pressed (set in the Inspector).</summary>
    private static void Wire(Component target, string buttonField, string method) =>
      ((Button)Get(target, buttonField)).onClick.AddPersistentListener(target, method);

    /// <summary>
    /// Extension entry point that starts the depth at 0.
    /// </summary>
    private static void Own<T>(this T component) where T : Component => Own((Component)component, 0);

    /// <summary>
    /// Gives every empty serialized field of an engine-object type its own new child object named after the field (the widgets of a
    /// screen each have their own), and does the same for the project components made that way.
    /// </summary>
    private static void Own(Component component, int depth)
    {
      // Stops after depths 0 to 4, so components whose fields make each other cannot recurse
      // without end.
      if (depth > 4) return;
      foreach (var field in UnityEngine.Runtime.Serialization.SerializedFields(component.GetType()))
      {
        // Skips fields declared in the engine's own assembly, and fields already holding any
        // reference, a None value included.
        if (field.DeclaringType.Assembly == typeof(UnityEngine.Object).Assembly || field.GetValue(component) != null) continue;
        var made = Make(field.FieldType, component.transform, field.Name);
        if (made == null) continue;
        field.SetValue(component, made);
        // Recurses only into project components, not into Transforms or engine components such as
        // Button.
        if (made is Component c && !(c is Transform) && c.GetType().Assembly != typeof(UnityEngine.Object).Assembly) Own(c, depth + 1);
      }
    }

    private static object Make(Type type, Transform parent, string name)
    {
      // Exact widget types are tested first, then any other concrete component type.
      if (type == typeof(GameObject)) return Child(parent, name);
      if (type == typeof(Transform) || type == typeof(RectTransform)) return Child(parent, name).transform;
      // A field typed InputField gets a CustomInputField through Input.
      if (type == typeof(InputField)) return Input(parent, name);
      if (type == typeof(Dropdown)) return Dropdown(parent, name);
      if (type == typeof(Button)) return TextButton(parent, name, out _);
      if (type == typeof(ScrollRect)) return Scroll(parent, name);
      if (type == typeof(Toggle))
      {
        var toggle = Add<Toggle>(parent, name);
        Label(toggle.transform, "Label", name);
        return toggle;
      }
      // Other concrete components get a bare child. Abstract types and non-component types,
      // ScriptableObjects and strings among them, give null, and the field stays empty.
      if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract) return Add(parent, name, type);
      return null;
    }

    /// <summary>
    /// The non-generic form of Add, used by Make when the type is known only at run time.
    /// </summary>
    private static Component Add(Transform parent, string name, Type type) => Child(parent, name).AddComponent(type);
  }
}
