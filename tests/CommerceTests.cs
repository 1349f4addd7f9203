/*
 * Drives the commerce screens inside their scenes the way a user would and checks both what the
 * screens show and what the shared Store of the studio server then holds. The screens talk to that
 * server over HTTP, so answers arrive over later frames: nearly every action is followed by Settle
 * or an Until before anything is asserted. A typical test makes an account in the Store, boots the
 * main scene, logs in, goes to a tab, acts, settles and compares the screen with the Store. Store
 * reads and writes go through Store.Locked. Ids for contents, notifications and class nodes come
 * from one static counter shared by all the tests. Callbacks that the host program would provide
 * are set on Commerce.Instance by HostHooks and EditorHook, so a test that needs them sets them
 * after Home has booted the screens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Calrero.Data;
using Component_Commerce;
using SongPackageEditor = Component_MnkEditor.SongPackageEditor;
using Component_Zip;
using Midi = NAudio.Midi;
using Example;
using UnityEngine;
using UnityEngine.Runtime;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Tests.StudioServerFixture;

namespace Tests
{
  /// <summary>
  /// 001's screens as the scenes hold them (CommerceMain, CommerceLogin, CommerceHome), booted by Commerce and driven the way their
  /// buttons are, against the studio server stand-in.
  /// </summary>
  [Collection("Engine")]
  public class CommerceTests : ScreenTests
  {
    public CommerceTests() : base("commerce")
    {
      // xUnit makes a new instance of the class for each test, so this runs before every test, and
      // Boot can load CommerceScenes.Main only because of it.
      CommerceScenes.Register();
    }

    // ------------------------------------------------------------------ helpers

    /// <summary>Runs frames until no request is waited for: the waiting screen is down and every answer has been handled (the screens
    /// may take the waiting screen down while a request they started is still under way, e.g. the song's download).</summary>
    private static void Settle() =>
      Until(() => !Waiting && BestHTTP.HTTPManager.RequestsUnderWay == 0 && BestHTTP.HTTPManager.PendingCallbacks == 0);

    /// <summary>
    /// Settle needs this to be false, and it only turns false once the screens have hidden their
    /// waiting overlay.
    /// </summary>
    private static bool Waiting => In<Waiting>().gameObject.activeSelf;

    /// <summary>
    /// Members are looked up by their string names and then cast. If a screen renames a field, or
    /// changes the field's type, these tests fail only when they run, with a lookup error or an
    /// InvalidCastException.
    /// </summary>
    private static T Field<T>(object target, string name) => (T)Inspector.Get(target, name);

    private static void Boot()
    {
      // The scene loads synchronously. The frames that follow let the splash finish, so no test
      // acts while the splash still covers the login tab.
      SceneManager.LoadSceneImmediate(CommerceScenes.Main);
      Until(() => Shown<LoginTab>() && !In<SplashScreen>().gameObject.activeSelf);
    }

    private static Component_Commerce.MessageBox Box => In<Component_Commerce.MessageBox>();

    /// <summary>
    /// The body text of the box. Tests that check the headline read the box's titleLabel instead.
    /// </summary>
    private static string BoxMessage => Field<Text>(Box, "contentLabel").text;

    /// <summary>
    /// Gives null unless the field's warning object is active, so text left in a hidden error label
    /// does not count as a current error.
    /// </summary>
    private static string Error(InputFieldWithError field) =>
      Field<GameObject>(field, "warning").activeSelf ? Field<Text>(field, "errorLabel").text : null;

    /// <summary>
    /// Fills both fields and presses login the way the tab's button does. After Settle the server
    /// has answered, so the screen is either on home or showing a field error.
    /// </summary>
    private static void LogIn(string email, string password)
    {
      var tab = In<LoginTab>();
      Field<InputFieldWithError>(tab, "emailInputField").Text = email;
      Field<InputFieldWithError>(tab, "passwordInputField").Text = password;
      tab.ButtonLogin();
      Settle();
    }

    /// <summary>
    /// Every account gets a fresh email and the shared Password, and is already approved, so login
    /// goes straight through. The teacher flag decides which home tab opens first: Classes for
    /// teachers, Requests otherwise.
    /// </summary>
    private static StudioServer.Account Producer(bool teacher = false) =>
      Store.AddAccount(UniqueEmail(), Password, "Asha Rao", approved: true, teacher: teacher);

    /// <summary>Boots and logs a new approved producer in; the home screen shows.</summary>
    private static StudioServer.Account Home(bool teacher = false)
    {
      // Boot comes after the account is added so that the server knows the email by the time LogIn
      // sends it.
      var account = Producer(teacher);
      Boot();
      LogIn(account.Email, Password);
      Assert.True(Shown<HomeController>());
      return account;
    }

    /// <summary>
    /// Pop is at index 0, the dropdown's default, which the album test picks by IndexOf.
    /// </summary>
    private static readonly List<string> Genres = new List<string> { "Pop", "Rock", "Jazz" };
    private static readonly List<string> Languages = new List<string> { "English", "Hindi" };

    /// <summary>What the host (011's StudioController) hands the screens: the genre and language lists.</summary>
    private static void HostHooks()
    {
      // Any request that is not for GENRES is answered with Languages. Adding a new
      // DataRequestType would therefore get the language list until this hook is changed.
      Commerce.Instance.OnRequestData = (type, callback) => callback(type == DataRequestType.GENRES ? Genres : Languages);
    }

    /// <summary>
    /// Incremented with Interlocked, so the first id handed out is 1_000_001. Notifications and
    /// class nodes take their ids from this same sequence.
    /// </summary>
    private static int nextContentId = 1_000_000;

    /// <summary>A content of the producer's that the server holds, in that state (0 working .. 3 expired).</summary>
    private static StudioServer.ContentItem Content(StudioServer.Account owner, string name, int status) =>
      Store.Locked(() =>
      {
        // Status follows the screens' scheme: 0 working, 1 submitted, 2 approved, 3 expired.
        // Updated uses the Store's own clock rather than the machine's.
        var content = new StudioServer.ContentItem
        {
          Id = Interlocked.Increment(ref nextContentId), OwnerId = owner.Id, SongName = name, MusicDirector = "Some Director",
          Status = status, Updated = Store.Now
        };
        Store.Contents.Add(content);
        return content;
      });

    /// <summary>
    /// Goes through ChangeTabCheckingSave, which checks for unsaved edits before switching. Settle
    /// then lets the new tab's list request finish.
    /// </summary>
    private static void GoTo(string tab)
    {
      In<HomeController>().ChangeTabCheckingSave(tab);
      Settle();
    }

    /// <summary>The rows a panel's list shows, in order, split where a table's header or empty message starts.</summary>
    private static List<List<object>> Tables(Component panel)
    {
      // Walks the scroller's cells in display order and skips inactive ones. A header or an
      // empty-table message opens a new list, and each row's itemData goes into the last list
      // opened. A row shown before any header would make tables.Last() throw. Example: four
      // contents in states 0 to 3 and no albums give five lists, the last two empty.
      var tables = new List<List<object>>();
      foreach (Transform cell in panel.GetComponentInChildren<StudioScrollController>().GetEnhancedScroller().ScrollRect.content)
      {
        if (!cell.gameObject.activeSelf) continue;
        if (cell.GetComponent<TableViewHeader>() != null || cell.GetComponent<TableViewMessage>() != null) tables.Add(new List<object>());
        else if (cell.GetComponent<TableViewItem>() is TableViewItem row) tables.Last().Add(Field<object>(row, "itemData"));
      }
      return tables;
    }

    /// <summary>Types into the field the way a user does: focus, text, focus lost (onEndEdit).</summary>
    private static void Type(InputField field, string text)
    {
      // The frame after focusing lets the field take focus before its text changes. Deactivating
      // it then raises onEndEdit, which is what the screens that save on end of edit react to.
      field.ActivateInputField();
      Engine.Frame();
      field.text = text;
      field.DeactivateInputField();
    }

    private static void Click(Button button)
    {
      // onClick.Invoke alone ignores interactable. The assert makes a disabled or hidden button
      // fail the test, with the button's name, instead of being pressed where a user could not
      // press it.
      Assert.True(button.interactable && button.gameObject.activeInHierarchy, button.name + " can't be pressed");
      button.onClick.Invoke();
    }

    /// <summary>
    /// Only active rows are searched, and the first whose itemData matches is used. It throws if
    /// the list has not loaded that item yet, which is why callers settle first.
    /// </summary>
    private static TableViewItem Row(Component panel, Func<object, bool> match) =>
      panel.GetComponentsInChildren<TableViewItem>().First(r => match(Field<object>(r, "itemData")));

    // ------------------------------------------------------------------ boot and login

    [Fact]
    public void BootThemesTheSplashAndReachesTheLoginScreen()
    {
      Boot();

      // The true argument includes inactive children, because by now the splash has been hidden.
      Assert.Equal("Studio", In<SplashScreen>().GetComponentInChildren<Text>(true).text);
      Assert.False(In<SplashScreen>().gameObject.activeSelf);
      Assert.False(In<HomeController>().gameObject.activeSelf);
      Assert.Equal(LoginController.Tabs.Login, In<LoginController>().CurrentTabId);
      Assert.False(Commerce.HasSession);
    }

    [Fact]
    public void LoginChecksTheFieldsBeforeAskingTheServer()
    {
      Boot();
      var tab = In<LoginTab>();
      var email = Field<InputFieldWithError>(tab, "emailInputField");

      // The empty and the malformed email are both rejected on the email field. The wrong password
      // can only be caught by the server, and its error shows on the password field.
      LogIn("", Password);
      Assert.Equal(StringTable.EmailAddressRequiredError, Error(email));
      LogIn("not-an-email", Password);
      Assert.Equal(StringTable.InvalidEmailAddressError, Error(email));
      LogIn(Producer().Email, "wrong-password");
      Assert.Equal(StringTable.YourUsernameOrPasswordIsIncorrectError, Error(Field<InputFieldWithError>(tab, "passwordInputField")));
      Assert.False(Shown<HomeController>());
    }

    [Fact]
    public void GoodLoginReachesHomeAndIsRemembered()
    {
      var account = Home();

      // The requests tab is the first tab a producer sees. The email is saved under the Email key
      // of PlayerPrefs.
      Assert.Equal(HomeController.RequestsKey, In<HomeController>().CurrentTabId);
      Assert.Equal(account.Email, Commerce.Instance.Session.User.email);
      Assert.False(Shown<LoginController>());
      Assert.Equal(account.Email, PlayerPrefs.GetString("Email"));
    }

    [Fact]
    public void RememberedLoginSurvivesTheProgramsQuit()
    {
      var account = Home();
      // The program's run ends with its input.
      var framesAfterInputEnds = Engine.FramesAfterInputEnds;
      // With no frames after input ends, running on an empty reader ends the run at once. The
      // PlayerPrefs.json copied below has to exist by then. The saved count is put back
      // afterwards, so later tests keep their setting.
      Engine.FramesAfterInputEnds = 0;
      Engine.Run(new StringReader(""));
      Engine.FramesAfterInputEnds = framesAfterInputEnds;

      // A new run on the machine that kept the PlayerPrefs file.
      var nextRun = Path.Combine(dir, "next-run");
      Directory.CreateDirectory(nextRun);
      File.Copy(Path.Combine(dir, "PlayerPrefs.json"), Path.Combine(nextRun, "PlayerPrefs.json"));
      // The engine is pointed at the new folder and reset, so the boot below can only find the
      // login in the copied file.
      Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", nextRun);
      Engine.Reset();
      Boot();
      var tab = In<LoginTab>();
      // Both the email and the password come back filled in, not the email alone.
      Assert.Equal((account.Email, Password), (Field<InputFieldWithError>(tab, "emailInputField").Text, Field<InputFieldWithError>(tab, "passwordInputField").Text));
    }

    [Fact]
    public void TermsComeFromTheServerAndTheirAcceptanceIsSent()
    {
      var account = Home();
      GoTo(HomeController.ProfileKey);
      // The contracts button asks the server for the terms, and the popup shows the first page.
      // Settle waits for those pages.
      In<ProfileTab>().ButtonReviewContracts();
      Settle();
      var terms = In<TermsPopup>();
      Assert.Contains(terms.GetComponentsInChildren<Text>(), t => t.text == Store.TermsPages[0]);

      // Paged through to the last page, where the agreement is ticked and accepted.
      void Accept()
      {
        // Each press before the last page only steps forward. For example, three pages take two
        // steps, and then the third press, with the box ticked, accepts.
        for (int page = 1; page < Store.TermsPages.Count; page++) terms.ButtonAgree();
        Field<Toggle>(terms, "toggleAgreeToTerms").isOn = true;
        terms.ButtonAgree();
      }
      Accept();
      // The first acceptance shows the Congrats tab, and Continue shows the terms again. Only the
      // second acceptance marks the account and returns to home.
      Assert.True(Shown<CongratsTab>());
      In<CongratsTab>().ButtonContinue();
      Settle();
      Accept();
      Settle();
      Assert.True(account.AcceptedTerms);
      Assert.True(Shown<HomeController>());

      // A single page is the last already: accept reveals the agreement instead of stepping past it.
      var onePage = ScriptableObject.CreateInstance<Terms>();
      onePage.Pages = new[] { new Terms.Page { Content = "Only page" } };
      // The popup's terms asset is replaced directly, so Show starts again from this single page
      // and ignores the server's pages.
      Inspector.Set(terms, "terms", onePage);
      terms.Show();
      terms.ButtonAgree();
      Assert.True(Field<GameObject>(terms, "gameObjectAgreeToTerms").activeSelf);
      Assert.Contains(terms.GetComponentsInChildren<Text>(), t => t.text == "Only page");
    }

    // ------------------------------------------------------------------ registration

    [Fact]
    public void RegistrationChecksItsFieldsThenSendsTheForm()
    {
      Boot();
      var email = UniqueEmail();
      // The email typed on the login tab is carried into the register form. The account checked
      // for below is looked up by this email, which is never typed on the register tab.
      Field<InputFieldWithError>(In<LoginTab>(), "emailInputField").Text = email;
      In<LoginTab>().ButtonRegister();
      Settle();
      Assert.Equal(LoginController.Tabs.Register, In<LoginController>().CurrentTabId);

      var tab = In<RegisterTab>();
      InputFieldWithError Input(string name) => Field<InputFieldWithError>(tab, name);
      Input("lastNameInputField").Text = "Kumar";
      Input("passwordInputField").Text = Password;
      Input("repeatPasswordInputField").Text = Password;
      // The submit button is found by its object name and pressed through Click, so a disabled
      // submit would fail the test here.
      var submit = tab.GetComponentsInChildren<Button>().Single(b => b.name == "SubmitButton");
      Click(submit);
      Settle();
      // Nothing is sent while a field is missing: the first name, the address, the country's area code.
      Assert.True(Field<GameObject>(Input("nameInputField"), "warning").activeSelf);
      Assert.True(Field<GameObject>(Input("Address1InputField"), "warning").activeSelf);
      Assert.False(Field<GameObject>(Input("lastNameInputField"), "warning").activeSelf);
      // None of the failed checks may reach the server, so no account with this email exists yet.
      Assert.False(Store.Locked(() => Store.Accounts.Any(a => a.Email == email)));

      Input("nameInputField").Text = "Ravi";
      Input("Address1InputField").Text = "1 Main Road";
      Input("cityInputField").Text = "Pune";
      Input("stateAddressInputField").Text = "MH";
      Input("zipCodeInputField").Text = "411001";
      Input("phoneNumberInputField").Text = "9876543210";
      var country = Field<Dropdown>(Field<AddressRegistrationField>(tab, "addressRegistration"), "countryDropdown");
      // The country is chosen by its label. The area code the form sends comes from this country,
      // as the +91 prefix and the IN code checked below show.
      country.value = country.options.FindIndex(o => o.text == "India");
      Field<Toggle>(tab, "IsApplyingForTeacher").isOn = true;
      // A portfolio pdf picked for a file slot, then another in its place: the form sends the second one's own bytes.
      var pdfs = new[] { "old", "portfolio" }.Select(name => Path.Combine(dir, name + ".pdf")).ToArray();
      foreach (var pdf in pdfs)
      {
        // Each file's content includes its own path, so the two files have different bytes and
        // different base64 strings.
        File.WriteAllText(pdf, "%PDF-1.4 " + pdf);
        Click(Field<Button>(tab, "ButtonFile1"));
        // The file button opens a file dialog, and this answers it with the path. The second pass
        // replaces the first file in the same slot.
        InputDriver.Execute(pdf);
        Settle();
      }
      Click(submit);
      Settle();

      Assert.Equal((LoginController.Tabs.Pending, true), (In<LoginController>().CurrentTabId, Field<GameObject>(In<PendingTab>(), "thanksGroup").activeSelf));
      var account = Store.Locked(() => Store.Accounts.Single(a => a.Email == email));
      // The phone number is sent with the area code in front, and the teacher toggle is sent as
      // the string "1".
      Assert.Equal(("IN", "+919876543210", "1"), (account.Registration["countryCode"], account.Registration["phoneNumber"], account.Registration["flg_teacher"]));
      var files = account.Registration["files"];
      // Only the bytes of the second file are in the form. The first file, which it replaced, is
      // not.
      Assert.Equal((false, true), (files.Contains(Convert.ToBase64String(File.ReadAllBytes(pdfs[0]))), files.Contains(Convert.ToBase64String(File.ReadAllBytes(pdfs[1])))));
      // A new registration waits for approval, which is why the pending tab shows.
      Assert.False(account.Approved);
    }

    // ------------------------------------------------------------------ contents

    [Fact]
    public void RequestsTabAcceptsARequestAndOpensItForEditing()
    {
      // The request is dated a day in the past.
      var request = Store.AddRequest("Song " + Guid.NewGuid().ToString("N"), "Some Director", "English", 1000, DateTime.UtcNow.AddDays(-1));
      Home();
      HostHooks();
      // HostHooks is set after Home, and this Settle lets the requests tab finish loading before
      // its rows are searched.
      Settle();

      Row(In<RequestsTab>(), data => (data as Request)?.Id == request.Id).ButtonSelect();
      // Selecting a request only asks for confirmation. Nothing is sent until Yes is pressed.
      Assert.Equal(StringTable.RequestAcceptMessage, BoxMessage);
      Box.ButtonYes();
      Until(() => In<HomeController>().CurrentTabId == HomeController.EditKey);

      Assert.Equal(request.SongName, Commerce.Instance.Session.CurrentContent.Name);
      // Accepting makes a content on the server. The request records it in TakenByContent, and
      // that content becomes the session's current content.
      Assert.Equal(request.TakenByContent, Commerce.Instance.Session.CurrentContent.Id);
      Assert.True(Shown<ContentEditTab>());
    }

    [Fact]
    public void ContentsListGroupsTheContentsByState()
    {
      var account = Home();
      Content(account, "Working song", 0);
      Content(account, "Song in review", 1);
      Content(account, "Approved song", 2);
      Content(account, "Expired song", 3);
      GoTo(HomeController.ContentsKey);

      var tables = Tables(In<ContentsSelectionPanel>());
      // Each of the first three tables holds the content of one state, in the order working,
      // submitted, approved.
      Assert.Equal(new[] { "Working song" }, tables[0].Cast<Content>().Select(c => c.Name));
      Assert.Equal(new[] { "Song in review" }, tables[1].Cast<Content>().Select(c => c.Name));
      Assert.Equal(new[] { "Approved song" }, tables[2].Cast<Content>().Select(c => c.Name));
      // No albums yet: both album tables show their empty message.
      Assert.Equal(5, tables.Count);
      Assert.Empty(tables[3]);
      // The title's token is themed from CommerceVariables.
      Assert.Equal("Your songs", In<ContentsTab>().GetComponentInChildren<Text>().text);
    }

    [Fact]
    public void NewSongRequestNeedsAnAlbumOrMovieAndCreatesTheSong()
    {
      var account = Home();
      GoTo(HomeController.ContentsKey);
      In<ContentsSelectionPanel>().ButtonAddNewSong();
      var panel = In<NewContentPanel>();
      Assert.True(Shown<NewContentPanel>());

      var name = "New song " + Guid.NewGuid().ToString("N");
      Field<InputField>(panel, "contentNameInputField").text = name;
      Field<InputField>(panel, "contentMusicDirectorInputField").text = "A. R. Director";
      // The name and the music director are not enough: submit only becomes interactable once the
      // movie name is also given.
      Assert.False(Field<Button>(panel, "submitButton").interactable);
      Field<InputField>(panel, "contentMovieNameInputField").text = "The Movie";
      Assert.True(Field<Button>(panel, "submitButton").interactable);
      panel.TryToCreateNewContent();
      Settle();

      var content = Store.Locked(() => Store.Contents.Single(c => c.SongName == name));
      // The new song belongs to the logged-in account, starts in state 0, and is not a lesson.
      Assert.Equal((account.Id, "The Movie", 0, false), (content.OwnerId, content.MovieName, content.Status, content.Lesson));
      Assert.True(Shown<ContentsSelectionPanel>());
      Assert.Equal("\"" + name + "\" created", Field<Text>(Box, "titleLabel").text);

      // The same song again: the server refuses it, and the box says why.
      Box.ButtonNo();
      In<ContentsSelectionPanel>().ButtonAddNewSong();
      Field<InputField>(panel, "contentNameInputField").text = name;
      Field<InputField>(panel, "contentMusicDirectorInputField").text = "A. R. Director";
      Field<InputField>(panel, "contentMovieNameInputField").text = "The Movie";
      panel.TryToCreateNewContent();
      Settle();
      Assert.Equal("\"" + name + "\" already registered", Field<Text>(Box, "titleLabel").text);
      // The refusal leaves only one content with this name in the Store.
      Assert.Single(Store.Locked(() => Store.Contents.Where(c => c.SongName == name).ToList()));
    }

    /// <summary>What the host (011's StudioController) does when the screens ask for the editor: 003's SongPackageEditor made from
    /// its prefab under the given parent, registered, initialized and reporting its changes.</summary>
    private static void EditorHook()
    {
      // The editor prefab is built once for the test, and each request from the screens makes a
      // new copy of it.
      var prefab = MnkEditorScene.BuildSongPackageEditor();
      // As the loader leaves a prefab that a scene holds.
      SceneLoader.FillAndDeserialize(prefab.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToList());
      Commerce.Instance.OnRequestInitializeEditor = parent =>
      {
        var editor = UnityEngine.Object.Instantiate(prefab);
        // worldPositionStays is false, so the copy keeps its own local layout under the parent the
        // screens give.
        editor.transform.SetParent(parent, false);
        Commerce.Instance.RegisterCommerce(editor, editor.gameObject);
        editor.Initialize();
        // The screens learn about edits only through this event. HasEditionToSave in the edit test
        // depends on it.
        editor.Changed += Commerce.Instance.EditorChanged;
      };
    }

    /// <summary>
    /// By the MIDI standard, a tempo of 500000 microseconds per quarter note is 120 beats a minute,
    /// and the tempo event sits at time 0.
    /// </summary>
    private static readonly byte[] SongMidi = MidiBytes.Make(480, (0, new Midi.TempoEvent(500000, 0)), MidiBytes.Note(0, 1, 60, 480));

    private SongPackage Package(byte[] bytes)
    {
      // A unique name, so that reading back several uploads in one test never overwrites an
      // earlier file.
      var path = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".mnk");
      File.WriteAllBytes(path, bytes);
      return SongPackage.Open(new ZipReader(path, dir));
    }

    [Fact]
    public void SongEditDownloadsTheSongThenSavesUploadsAndSubmitsIt()
    {
      var account = Home();
      HostHooks();
      EditorHook();
      var content = Content(account, "Tum Hi Ho", 0);
      // The package that the server hands out is built here and saved to a file, and that file's
      // bytes become the content's File.
      var package = SongPackage.Create();
      package.MetaData.SongName = "Tum Hi Ho";
      package.MetaData.MusicDirector = "Mithoon";
      package.CoverBytes = new Texture2D(4, 4).EncodeToJPG();
      package.MidiBytes = SongMidi;
      package.SongData.ChannelsAdd(new SongData.Channel(1, "Voice"));
      var original = Path.Combine(dir, "original.mnk");
      package.Save(new ZipWriter(original));
      Store.Locked(() => content.File = File.ReadAllBytes(original));

      GoTo(HomeController.ContentsKey);
      Row(In<ContentsSelectionPanel>(), data => (data as Content)?.Id == content.Id).ButtonSelect();
      // Selecting the row downloads the file and asks the host for an editor through EditorHook.
      // Settle waits for the download, which can still be under way after the waiting screen is
      // gone.
      Settle();
      // The editor the host made holds the package downloaded from the server.
      var editor = (SongPackageEditor)Commerce.Instance.Editor;
      Assert.Equal("Mithoon", editor.SongPackage.MetaData.MusicDirector);
      // The downloaded copy is kept under Contents, named by the content id.
      Assert.True(File.Exists(Path.Combine(dir, "Contents", content.Id + ".mnk")));

      // An edit, saved: the package goes back to the server.
      editor.GetComponentInChildren<Component_DorderiaEditor.MetadataTab>().InputFieldLyricistValueChanged("Irshad Kamil");
      // A frame so that the editor's Changed event has reached Commerce before the tab is asked
      // about unsaved edits.
      Engine.Frame();
      var tab = In<ContentEditTab>();
      Assert.True(tab.HasEditionToSave());
      tab.SaveCurrentEdition();
      // The first Yes confirms the save. The box then shows again with the result once the upload
      // has answered, and the second Yes closes it.
      Box.ButtonYes();
      Until(() => Box.gameObject.activeSelf);
      Box.ButtonYes();
      // The package is read back from the bytes the server now holds, not from the editor.
      Assert.Equal("Irshad Kamil", Package(content.File).MetaData.Lyricist);
      // After a save nothing is left to save.
      Assert.False(tab.HasEditionToSave());

      // Submitted: checked by the editor, uploaded and sent for review.
      tab.SubmitEditingContent();
      Box.ButtonYes();
      // As with saving, a confirmation comes first, and the result box appears only once the
      // upload and submission have been answered.
      Until(() => Box.gameObject.activeSelf);
      Assert.Equal("Thanks! Your submission will be reviewed shortly!", BoxMessage);
      // State 1 is the submitted state of Content's scheme.
      Assert.Equal(1, content.Status);
      Box.ButtonYes();
      Settle();
      Assert.Equal(HomeController.ContentsKey, In<HomeController>().CurrentTabId);
    }

    // ------------------------------------------------------------------ albums

    [Fact]
    public void AlbumIsCreatedGivenTracksUpdatedAndPublished()
    {
      var account = Home();
      HostHooks();
      var song = Content(account, "Approved song", 2);
      GoTo(HomeController.ContentsKey);
      // The collections screen opens on the metadata tab for a new album.
      In<ContentsSelectionPanel>().ButtonGotoCollectionsScreen();
      var editor = In<CollectionTabController>();
      var metadata = In<CollectionMetadataTab>();
      Assert.True(Shown<CollectionMetadataTab>());

      // New album: its metadata, saved when the tracks are first opened.
      Type(Field<InputField>(metadata, "albumNameInputField"), "First Cut");
      Type(Field<InputField>(metadata, "directorInputField"), "The Band");
      Type(Field<InputField>(metadata, "yearInputField"), "2020");
      // The first genre, which the dropdown shows before any choice.
      Field<Dropdown>(metadata, "genreDropdown").value = Genres.IndexOf("Pop");
      var cover = Path.Combine(dir, "cover.png");
      File.WriteAllBytes(cover, new Texture2D(4, 4).EncodeToPNG());
      Click(Field<Button>(metadata, "buttonUploadArtwork"));
      // The artwork button opens a file dialog, and this answers it with the PNG's path.
      InputDriver.Execute(cover);
      Click(Field<Button>(editor, "tracksMenuEntryButton"));
      Settle();
      // Exactly one album of this account exists, which shows that opening tracks saved the album
      // rather than only switching tab.
      var album = Store.Locked(() => Store.Albums.Single(a => a.OwnerId == account.Id));
      Assert.Equal(("First Cut", "The Band", "Pop", "2020"), (album.Name, album.Artist, album.Genre, album.Year));

      // A track, and the approved song chosen for it.
      var tracks = In<CollectionTracksTab>();
      Click(Field<Button>(Field<CollectionTracksController>(tracks, "tracksController"), "addNewTrack"));
      Settle();
      tracks.GetComponentsInChildren<TrackDataItem>().Single().ChooseTrackButton();
      Settle();
      // Only approved contents are offered for a track, which is why the song was made in state 2.
      Row(In<CollectionPickSongsPanel>(), data => (data as Content)?.Id == song.Id).ButtonSelect();
      Settle();
      Assert.Equal(song.Id, album.Tracks.Single().SongId);
      Assert.True(Shown<CollectionAddTracksPanel>());

      // The name changed and saved.
      Click(Field<Button>(editor, "metadataMenuEntryButton"));
      Type(Field<InputField>(metadata, "albumNameInputField"), "Final Cut");
      // Saving needs the update button. The metadata is typed through Type, so the screen has seen
      // the end of the edit before saving.
      Click(Field<Button>(editor, "updateMetadataButton"));
      Settle();
      Assert.Equal("Your album has been saved.", BoxMessage);
      Box.ButtonYes();
      Assert.Equal("Final Cut", album.Name);

      // Published: the album goes on sale and the contents list shows it published.
      Click(Field<Button>(editor, "publishAlbumButton"));
      // Yes confirms publishing, and the result box comes only after the server has answered.
      Box.ButtonYes();
      Until(() => Box.gameObject.activeSelf);
      Assert.Equal("Your album was published successfully.", BoxMessage);
      Box.ButtonYes();
      Settle();
      // Publishing sets StageId on the album.
      Assert.NotNull(album.StageId);
      Assert.Equal(HomeController.ContentsKey, In<HomeController>().CurrentTabId);
      // Published albums are shown in the fifth table of the contents list.
      Assert.Equal(new[] { "Final Cut" }, Tables(In<ContentsSelectionPanel>())[4].Cast<Collection>().Select(c => c.Name));

      // Re-opened, it shows its cover, which a save keeps.
      var coverAddress = album.Cover;
      Row(In<ContentsSelectionPanel>(), data => (data as Collection)?.Id == album.Id).ButtonSelect();
      // Opening an album asks for confirmation first.
      Box.ButtonYes();
      Settle();
      Assert.True(Field<RawImage>(metadata, "artworkImage").gameObject.activeSelf);
      Type(Field<InputField>(metadata, "albumNameInputField"), "Last Cut");
      Click(Field<Button>(editor, "updateMetadataButton"));
      Settle();
      Box.ButtonYes();
      // A save made without picking new artwork keeps the cover address the album already had.
      Assert.Equal(("Last Cut", coverAddress), (album.Name, album.Cover));
      Assert.NotNull(album.CoverImage);
    }

    // ------------------------------------------------------------------ notifications, stats, profile

    [Fact]
    public void NotificationsAreShownAndMarkedRead()
    {
      var account = Producer();
      // Locked needs a value to return, hence the 0.
      Store.Locked(() =>
      {
        Store.Notifications.Add(new StudioServer.Notification
        {
          Id = Interlocked.Increment(ref nextContentId), UserId = account.Id, Message = "Your song was approved.", Added = Store.Now.AddMinutes(1)
        });
        return 0;
      });
      Boot();
      LogIn(account.Email, Password);
      // The polling started at login finds them unread.
      var unread = Field<GameObject>(In<HomeNavigator>(), "unreadMessages");
      // The screens poll for notifications after login, so the unread marker turns on over frames
      // without any tab change.
      Until(() => unread.activeSelf);

      GoTo(HomeController.NotificationsKey);
      // Opening the tab marks every notification of the account as read on the server, and this
      // waits for all of them.
      Until(() => Store.Locked(() => Store.Notifications.Where(n => n.UserId == account.Id).All(n => n.Read)));

      var shown = In<NotificationsTab>().GetComponentsInChildren<NotificationItem>().Select(item => Field<NotificationData>(item, "notification").Message);
      Assert.Equal(new[] { "Your song was approved.", "Welcome to the studio, Asha Rao!" }, shown);
      // Once all are read, the unread marker turns off.
      Assert.False(unread.activeSelf);
    }

    [Fact]
    public void StatsShowTheSalesTheServerCounts()
    {
      var account = Home();
      // Sales of a past year, whichever day the test runs; the widget steps back to the first year with sales.
      var hit = Content(account, "Hit", 2);
      // Two months of one past year. The widget opens on the current year, so the loop below steps
      // back until no earlier year can be chosen.
      Store.AddSales(hit, new DateTime(2024, 3, 5), demos: 10, purchases: 4);
      Store.AddSales(hit, new DateTime(2024, 5, 9), demos: 0, purchases: 1);
      GoTo(HomeController.StatsKey);

      var stats = In<StatsTab>();
      var widget = In<SalesWidget>();
      while (Field<Button>(widget, "previousYearButton").interactable) widget.ButtonPreviousYear();
      var items = Field<SalesWidgetItem[]>(widget, "items");
      // Items are indexed from 0, so item 2 is the third month, the month of the first sales.
      items[2].ButtonClicked();
      var month = Field<TableDataGroup>(stats, "monthTable").GetViewElementsList().Select(e => e.Data).OfType<SalesGraph.SalesMonth>().Single();
      // Revenue is the server's figure for the month: 2.5 for this month, and 0.5 for the later
      // month with one purchase.
      Assert.Equal((10, 4, 2.5), (month.Demos, month.Purchases, month.Revenue));
      Assert.Equal(new object[] { month }, Tables(stats)[0]);
      // Each earlier month of sales is paid at its end, with the month's money.
      Assert.Equal(new[] { (new DateTime(2024, 5, 31, 23, 59, 59), 0.5), (new DateTime(2024, 3, 31, 23, 59, 59), 2.5) },
        Tables(stats)[1].Cast<Payment>().Select(p => (p.dateTime, p.money)));
      Assert.Equal("march 2024", Field<Text>(stats, "monthLabel").text);
      // Each bar is that month's revenue over the year's largest: 2.5/2.5 = 1, nothing for the
      // month between, and 0.5/2.5 = 0.2.
      Assert.Equal(new[] { 1f, 0f, 0.2f }, items.Skip(2).Take(3).Select(item => Field<Image>(item, "image").fillAmount));
      // All ten other months have an empty bar.
      Assert.Equal(10, items.Count(item => Field<Image>(item, "image").fillAmount == 0f));
    }

    [Fact]
    public void HelpShowsTheServersQuestions()
    {
      Home();
      GoTo(HomeController.HelpKey);

      var shown = In<HelpTab>().GetComponentsInChildren<HelpItem>().Select(item => Field<Text>(item, "questionLabel").text);
      // The questions are ordered by their text, ignoring case.
      Assert.Equal(Store.HelpQuestions.Select(q => q.Key).OrderBy(q => q, StringComparer.OrdinalIgnoreCase), shown);
    }

    [Fact]
    public void ProfileChangesThePasswordAndLogsOut()
    {
      var account = Home();
      GoTo(HomeController.ProfileKey);
      var profile = In<ProfileTab>();
      var current = Field<InputFieldWithError>(profile, "currentPasswordInputField");
      var button = Field<Button>(profile, "changePasswordButton");

      current.Text = "wrong-password";
      Field<InputField>(profile, "newPasswordInputField1").text = "newsecret";
      // The button stays disabled until the second new password has been typed as well.
      Assert.False(button.interactable);
      Field<InputField>(profile, "newPasswordInputField2").text = "newsecret";
      Click(button);
      Settle();
      // A wrong current password shows on its field, and the server keeps the old password.
      Assert.True(Field<GameObject>(current, "warning").activeSelf);
      Assert.Equal(Password, account.Password);

      current.Text = Password;
      Click(button);
      Settle();
      Assert.Equal("Your password has been successfully changed", BoxMessage);
      Assert.Equal("newsecret", account.Password);

      profile.ButtonLogOut();
      // Logging out needs the box's Yes. It then ends the session and returns to login.
      Box.ButtonYes();
      Assert.True(Shown<LoginTab>());
      Assert.False(Commerce.HasSession);
    }

    // ------------------------------------------------------------------ classes (teachers)

    /// <summary>The rows of the class tree, top to bottom.</summary>
    private static TreeButtonData[] TreeRows() =>
      In<TreeClassController>().GetComponentsInChildren<TreeButtonData>().OrderBy(r => r.transform.GetSiblingIndex()).ToArray();

    /// <summary>
    /// Takes the topmost add row of that type. While there is only one class, every module made
    /// through it goes into that class.
    /// </summary>
    private static TreeButtonData CreateRow(ClassNodeType type) => TreeRows().First(r => r.IsAddButton && r.CurrentTreeObject.nodeType == type);

    /// <summary>The editor the tree shows for the selected node (a class's or another node's).</summary>
    private static ClassesEditor NodeEditor() => In<TreeEditor>().GetComponentsInChildren<ClassesEditor>().Single();

    private static TreeButtonData NodeRow(string id) => TreeRows().Single(r => !r.IsAddButton && r.CurrentTreeObject.id == id);

    /// <summary>
    /// The type is compared as a string, so ThreeRows relies on the ClassNodeType names matching
    /// the Store's node types.
    /// </summary>
    private static List<StudioServer.ClassNode> Nodes(StudioServer.Account teacher, string type) =>
      Store.Locked(() => Store.ClassNodes.Where(n => n.OwnerId == teacher.Id && n.NodeType == type).OrderBy(n => n.NumOrder).ToList());

    [Fact]
    public void TeacherWithAClassLogsInToItsEditor()
    {
      var teacher = Producer(teacher: true);
      var theClass = Store.Locked(() =>
      {
        var node = new StudioServer.ClassNode { Id = Interlocked.Increment(ref nextContentId), OwnerId = teacher.Id, NodeType = "Class", Title = "Piano", NumOrder = 1 };
        Store.ClassNodes.Add(node);
        return node;
      });
      Boot();
      LogIn(teacher.Email, Password);

      var editor = NodeEditor();
      // A teacher who already has a class logs in straight to that class's editor, with its id and
      // title loaded.
      Assert.Equal((theClass.Id.ToString(), "Piano"), (editor.currentNode.id, Field<InputField>(editor, "nameInputfield").text));
    }

    [Fact]
    public void ClassesTreeIsCreatedEditedAndReordered()
    {
      var teacher = Home(teacher: true);
      Assert.Equal(HomeController.ClassesKey, In<HomeController>().CurrentTabId);
      Settle();
      // A teacher with no classes sees only the row for adding a class.
      Assert.Single(TreeRows());

      // A class, then two modules in it, each made from its "create" row.
      CreateRow(ClassNodeType.Class).ButtonSelect();
      Settle();
      var theClass = Nodes(teacher, "Class").Single();
      CreateRow(ClassNodeType.Module).ButtonSelect();
      Settle();
      CreateRow(ClassNodeType.Module).ButtonSelect();
      Settle();
      var modules = Nodes(teacher, "Module");
      // Modules get orders 1, 2 in the order they were made, and each belongs to the one class.
      Assert.Equal(new[] { 1, 2 }, modules.Select(m => m.NumOrder));
      Assert.All(modules, m => Assert.Equal(theClass.Id, m.ParentId));
      // Each module has its own row for adding a topic, and the add rows for modules and classes
      // come after the nodes they add to.
      Assert.Equal(new[] { "Class", "Module", "+Topic", "Module", "+Topic", "+Module", "+Class" },
        TreeRows().Select(r => (r.IsAddButton ? "+" : "") + r.CurrentTreeObject.nodeType));

      // The second module, which the editor opened when it was made, renamed and moved first.
      var first = modules[0].Id.ToString();
      var second = modules[1].Id.ToString();
      var editor = NodeEditor();
      Assert.Equal(second, editor.currentNode.id);
      Type(Field<InputField>(editor, "nameInputfield"), "Second module");
      // The rename is sent after the end of the edit. Until waits for the Store to change, because
      // nothing marks the request as settled sooner.
      Until(() => modules[1].Title == "Second module");
      Type(Field<InputField>(editor, "orderField"), "1");
      Settle();

      // Moving the second module to order 1 pushes the first one to 2.
      Assert.Equal(new[] { (second, 1), (first, 2) }, Nodes(teacher, "Module").Select(m => (m.Id.ToString(), m.NumOrder)));
      var moduleRows = TreeRows().Where(r => !r.IsAddButton && r.CurrentTreeObject.nodeType == ClassNodeType.Module).ToArray();
      Assert.Equal(new[] { second, first }, moduleRows.Select(r => r.CurrentTreeObject.id));
      Assert.Equal("Second module", Field<Text>(moduleRows[0], "label").text);
      // The status display shows the saved text once the changes have been answered.
      Assert.Equal(ClassesEditorStatusDisplay.SavedText, Field<Text>(In<ClassesEditorStatusDisplay>(), "statusLabel").text);
    }

    [Fact]
    public void EachNodeKeepsItsDifficultyAndPrerequisiteWhenAnotherIsOpened()
    {
      var (teacher, ids) = ThreeRows(ClassNodeType.Module);
      NodeRow(ids[0]).ButtonSelect();
      // The first module is named so that it can be chosen below by its label in the prerequisite
      // dropdown.
      Type(Field<InputField>(NodeEditor(), "nameInputfield"), "Basics");
      Settle();

      // The third module is made harder and requires the first; then the first is opened, and the third again.
      NodeRow(ids[2]).ButtonSelect();
      Field<Dropdown>(NodeEditor(), "difficultyDropdown").value = 2;
      Settle();
      var required = Field<Dropdown>(NodeEditor(), "preRequiredDropdown");
      required.value = required.options.FindIndex(o => o.text == "Basics");
      Settle();
      NodeRow(ids[0]).ButtonSelect();
      Settle();
      NodeRow(ids[2]).ButtonSelect();
      Settle();

      // The first two modules keep the default values the Store holds, difficulty 0 and
      // prerequisite "0". The third keeps its own values after the other module was opened and it
      // was opened again.
      Assert.Equal(new[] { (0, "0"), (0, "0"), (2, ids[0]) }, Nodes(teacher, "Module").Select(m => (m.Difficulty, m.PreRequiredId)));
    }

    /// <summary>Makes a class and rows of the given type (three classes, or three modules in the class).</summary>
    private static (StudioServer.Account, string[]) ThreeRows(ClassNodeType type)
    {
      var teacher = Home(teacher: true);
      Settle();
      // A module can only be added inside a class, so one class is made first, and all three
      // modules go into it.
      if (type != ClassNodeType.Class)
      {
        CreateRow(ClassNodeType.Class).ButtonSelect();
        Settle();
      }
      for (int n = 0; n < 3; n++)
      {
        CreateRow(type).ButtonSelect();
        Settle();
      }
      // The ids come back ordered by NumOrder, which is the order they were made.
      return (teacher, Nodes(teacher, type.ToString()).Select(m => m.Id.ToString()).ToArray());
    }

    /// <summary>Drags the row and lets it go between the given row and the row drawn under it (or at the top).</summary>
    private static void DropBelow(StudioServer.Account teacher, string id, TreeButtonData above, params string[] expected)
    {
      var row = NodeRow(id);
      var rows = TreeRows();
      // With above null, IndexOf gives -1, so below is the first row and is not used. above must
      // not be the last row, or the index runs past the end.
      var below = rows[Array.IndexOf(rows, above) + 1];
      var drag = new UnityEngine.EventSystems.PointerEventData(null) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left };
      var draggable = row.GetComponent<Draggable>();
      drag.position = row.transform.position;
      var (list, slot) = (row.transform.parent, row.transform.GetSiblingIndex());
      // The event has no EventSystem, only the left button and a position, which is all the
      // Draggable reads here.
      draggable.OnBeginDrag(drag);
      // The stand-in scroller places only its own rows: the placeholder is put in the slot a list layout gives it.
      list.GetChild(slot).position = row.transform.position;
      // The drop point is halfway between the two rows: with above at y 100 and below at y 60, it
      // drops at 80. With no row above, it drops one unit above the top row.
      drag.position = new Vector2(row.transform.position.x, above == null ? rows[0].transform.position.y + 1 : (above.transform.position.y + below.transform.position.y) / 2);
      draggable.OnDrag(drag);
      draggable.OnEndDrag(drag);
      Settle();

      // The row is looked up again after Settle, since the tree is rebuilt once the new order is
      // saved.
      var type = NodeRow(id).CurrentTreeObject.nodeType;
      // Orders must run 1, 2, 3 in the expected order, and the tree must draw the rows in that
      // same order.
      Assert.Equal(expected.Select((e, n) => (e, n + 1)), Nodes(teacher, type.ToString()).Select(m => (m.Id.ToString(), m.NumOrder)));
      Assert.Equal(expected,
        TreeRows().Where(r => !r.IsAddButton && r.CurrentTreeObject.nodeType == type).Select(r => r.CurrentTreeObject.id));
    }

    [Fact]
    public void AModuleDraggedUpOrDownTakesThePlaceItIsDroppedAt()
    {
      var (teacher, ids) = ThreeRows(ClassNodeType.Module);
      var (a, b, c) = (ids[0], ids[1], ids[2]);

      // Up right under the class, then down between two modules, then down to the last place.
      DropBelow(teacher, c, NodeRow(Nodes(teacher, "Class").Single().Id.ToString()), c, a, b);
      DropBelow(teacher, c, NodeRow(a), a, c, b);
      DropBelow(teacher, c, NodeRow(b), a, b, c);
    }

    [Fact]
    public void AModuleMovedIntoTheGapADeletionLeftTakesIt()
    {
      var (teacher, ids) = ThreeRows(ClassNodeType.Module);
      NodeRow(ids[1]).ButtonSelect();
      // Deleting asks for confirmation. The other modules keep their orders, 1 and 3.
      NodeEditor().DeleteNode();
      Box.ButtonYes();
      Settle();

      // Orders 1 and 3 are left; the third module is moved to 2, which no module holds.
      NodeRow(ids[2]).ButtonSelect();
      Type(Field<InputField>(NodeEditor(), "orderField"), "2");
      Settle();

      // Order 2 was free, so the third module takes it and the first module keeps 1.
      Assert.Equal(new[] { (ids[0], 1), (ids[2], 2) }, Nodes(teacher, "Module").Select(m => (m.Id.ToString(), m.NumOrder)));
    }

    [Fact]
    public void AClassDraggedUpOrDownTakesThePlaceItIsDroppedAt()
    {
      var (teacher, ids) = ThreeRows(ClassNodeType.Class);
      var (a, b, c) = (ids[0], ids[1], ids[2]);
      // A module is added under b so that a non-add row of b's sits between b and c. The third
      // drop is made right under that module.
      TreeRows().First(r => r.IsAddButton && r.CurrentTreeObject.parent?.id == b).ButtonSelect();
      Settle();

      // Up to the top, then down right under the class after it, then down under the last class's module to the last place.
      DropBelow(teacher, c, null, c, a, b);
      DropBelow(teacher, c, NodeRow(a), a, c, b);
      DropBelow(teacher, c, NodeRow(Nodes(teacher, "Module").Single().Id.ToString()), a, b, c);
    }

    [Fact]
    public void LessonsImportedIntoATopicCarryTheirSongsMetadata()
    {
      var teacher = Home(teacher: true);
      Settle();
      foreach (var type in new[] { ClassNodeType.Class, ClassNodeType.Module, ClassNodeType.Topic })
      {
        CreateRow(type).ButtonSelect();
        Settle();
      }
      NodeRow(Nodes(teacher, "Topic").Single().Id.ToString()).ButtonSelect();
      var midis = new[] { "Scales", "Chords" }.Select(name => Path.Combine(dir, name + ".mid")).ToArray();
      foreach (var midi in midis) File.WriteAllBytes(midi, SongMidi);

      // No editor of an earlier test blocks the screen while the dialog is open.
      Component_MnkEditor.MnkEditorFileDialog.ChangeBlockerState = null;
      NodeEditor().AddLessons();
      // Both MIDI paths are given in one answer, joined by semicolons, and each file becomes a
      // lesson with its own song.
      InputDriver.Execute(string.Join(";", midis));
      Until(() => Nodes(teacher, "Lesson").Count == 2);
      Settle();

      // The lessons' songs are saved as lesson contents of the teacher's, ordered by id, which
      // matches the order of the lessons.
      var songs = Store.Locked(() => Store.Contents.Where(c => c.OwnerId == teacher.Id && c.Lesson).OrderBy(c => c.Id).ToList());
      // The artist written into each imported package comes from the teacher account's name.
      Assert.All(songs, song => Assert.Equal("Asha", Package(song.File).MetaData.Artist));

      // The lesson opened (its song list filled) and renamed: the edit reaches the server.
      var lessons = Nodes(teacher, "Lesson");
      NodeRow(lessons[0].Id.ToString()).ButtonSelect();
      Type(Field<InputField>(NodeEditor(), "nameInputfield"), "Scales lesson");
      Until(() => lessons[0].Title == "Scales lesson");

      // Each lesson, the second opened after the first, takes the other's song from the autocomplete.
      foreach (var (lesson, song) in lessons.Zip(Enumerable.Reverse(songs)))
      {
        NodeRow(lesson.Id.ToString()).ButtonSelect();
        Settle();
        InputDriver.Execute("Click PickSong/Field/Input");
        // The first two letters have to single out the song in the autocomplete, and the click
        // takes the first item it lists.
        InputDriver.Execute("Type " + song.SongName.Substring(0, 2));
        InputDriver.Execute("Click ItemTemplate(Clone)");
        Settle();
      }
      // Each lesson now points at the other lesson's song, so the list of song ids comes back
      // reversed.
      Assert.Equal(songs.Select(s => s.Id).Reverse(), Nodes(teacher, "Lesson").Select(l => l.SongId));
    }
  }
}
