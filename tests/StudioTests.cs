using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Calrero.Data;
using Component_Commerce;
using Component_DorderiaEditor;
using Component_MnkEditor;
using Component_Zip;
using Example;
using MnkEditorStandalone;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Runtime;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Tests.StudioServerFixture;

namespace Tests
{
  /// <summary>
  /// The studio (011) started as the program starts it: its scenes registered by the start's list, the Studio scene loaded, and
  /// typed lines run by the input driver one after another once the previous one's work has settled, against the studio server
  /// stand-in.
  /// </summary>
  [Collection("Engine")]
  public class StudioTests : ScreenTests
  {
    public StudioTests() : base("studio")
    {
      Scenes.RegisterAll();
    }

    public override void Dispose()
    {
      // The editor-only studio subscribes to the static login override; later logins must reach the home screen again.
      typeof(LoginOverride).GetField(nameof(LoginOverride.Callback), BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
      base.Dispose();
    }

    /// <summary>Loads the start scene and runs frames until the login screen is up.</summary>
    private static void Start(string scene)
    {
      SceneManager.LoadScene(scene);
      Until(() => Shown<LoginTab>() && !In<SplashScreen>().gameObject.activeSelf);
    }

    /// <summary>Runs a typed line, then frames until its work (coroutines, requests under way) has settled, as the start's loop does.</summary>
    private static void Line(string line)
    {
      InputDriver.Execute(line);
      do
      {
        Engine.Frame();
        InputDriver.Pump();
        Thread.Sleep(1);
      } while (!InputDriver.Settled);
    }

    private static T Child<T>(Component parent, string name) where T : Component =>
      parent.GetComponentsInChildren<Transform>(true).First(t => t.name == name).GetComponent<T>();

    private static string[] Options(Component parent, string dropdown) => Child<Dropdown>(parent, dropdown).options.Select(o => o.text).ToArray();

    private static string BoxTitle => Child<Text>(In<Component_Commerce.MessageBox>(), "titleLabel").text;

    private static void LogIn(string email, string password)
    {
      Line("Click emailInputField/inputField");
      Line("Type " + email);
      Line("Click passwordInputField/inputField");
      Line("Type " + password);
      Line("LoginTab.ButtonLogin");
    }

    [Fact]
    public void StudioRunsFromTheStartWithTypedLines()
    {
      var account = Store.AddAccount(UniqueEmail(), Password, "Asha Rao", approved: true);
      var song = Store.Locked(() =>
      {
        var content = new StudioServer.ContentItem
        {
          Id = 7_000_000 + account.Id, OwnerId = account.Id, SongName = "Working song", MusicDirector = "Some Director", Updated = Store.Now
        };
        Store.Contents.Add(content);
        return content;
      });
      Start(StudioScene.Name);

      // A wrong password is refused; the field is clicked again to type the right one over it.
      LogIn(account.Email, "wrong");
      Assert.Equal(Component_Commerce.StringTable.YourUsernameOrPasswordIsIncorrectError, Child<Text>(Child<Transform>(In<LoginTab>(), "passwordInputField"), "errorLabel").text);
      Assert.False(Shown<HomeController>());
      Line("Click emailInputField/inputField");
      LogIn(account.Email, Password);
      Assert.True(Shown<HomeController>());

      // Home lists the contents.
      Line("Click ContentsButton");
      var row = In<ContentsSelectionPanel>().GetComponentsInChildren<TableViewItem>().Single();
      Assert.Contains(row.GetComponentsInChildren<Text>(), t => t.text == "Working song");

      // The song opens in the studio's editor, with the server's genres, languages and tags.
      Line("Click RowPrototype(Clone)");
      var editor = In<SongPackageEditor>();
      Assert.True(editor.gameObject.activeInHierarchy);
      Assert.Same(editor, Commerce.Instance.Editor);
      Assert.Equal("Working song", Child<InputField>(editor, "Name").text);
      Assert.Equal(Store.Genres, Options(editor, "Genre"));
      Assert.Equal(Store.Languages, Options(editor, "Language"));
      Assert.Equal(Store.Tags, editor.GetComponentInChildren<TagToggleGroup>(true).transform.Cast<Transform>()
        .Where(t => t.gameObject.activeSelf).Select(t => t.name));

      // Edited and saved: the package goes up to the server.
      Line("Click Lyricist");
      Line("Type Gulzar");
      Line("Click Genre");
      Line("Click Item 5: Film");
      Line("Click saveButton");
      Line("Click YesButton");
      Assert.Equal("Save success", BoxTitle);
      Line("Click YesButton");
      var saved = SongPackage.Open(new ZipReader(song.File, dir)).MetaData;
      Assert.Equal(("Gulzar", "Film"), (saved.Lyricist, saved.Genre));

      // An album, with a genre and a language of the server's lists.
      Line("ContentEditTab.ButtonGotoContents");
      Line("ContentsSelectionPanel.ButtonGotoCollectionsScreen");
      Assert.Equal(Store.Genres, Options(In<CollectionMetadataTab>(), "genreDropdown"));
      Line("Click albumNameInputField");
      Line("Type First Cut");
      Line("Click directorInputField");
      Line("Type The Band");
      Line("Click yearInputField");
      Line("Type 2020");
      Line("Click genreDropdown");
      Line("Click Item 1: Rock");
      Line("Click languageDropdown");
      Line("Click Item 1: Hindi");
      Line("Click updateMetadataButton");
      Assert.Equal("Album Saved", BoxTitle);
      Line("Click YesButton");
      var album = Store.Locked(() => Store.Albums.Single(a => a.OwnerId == account.Id));
      Assert.Equal(("First Cut", "The Band", "2020", "Rock", "Hindi"), (album.Name, album.Artist, album.Year, album.Genre, album.Language));

      // Logged out: back at the login screen.
      Line("Click ProfileButton");
      Line("ProfileTab.ButtonLogOut");
      Line("Click YesButton");
      Assert.True(Shown<LoginTab>());
      Assert.False(Commerce.HasSession);
    }

    [Fact]
    public void KeysAndADragReachTheScreensFromTypedLines()
    {
      var teacher = Store.AddAccount(UniqueEmail(), Password, "Asha Rao", approved: true, teacher: true);
      Start(StudioScene.Name);

      // Tab moves the focus from the e-mail field to the password field.
      Line("Click emailInputField/inputField");
      Line("Type " + teacher.Email);
      Line("Key Tab");
      Assert.Equal("passwordInputField", EventSystem.current.currentSelectedGameObject.transform.parent.name);
      Line("Type " + Password);
      Line("LoginTab.ButtonLogin");
      Assert.True(Shown<HomeController>());

      // A class and three modules, each made from its "create" row (the n-th row of the tree), then the first module dragged down
      // onto the second: it is dropped right under it and takes its place.
      Line("Click RowPrototype(Clone)[1]/selectButton");
      foreach (var createModule in new[] { 2, 4, 6 }) Line("Click RowPrototype(Clone)[" + createModule + "]/selectButton");
      int[] Modules() =>
        Store.Locked(() => Store.ClassNodes.Where(n => n.OwnerId == teacher.Id && n.NodeType == "Module").OrderBy(n => n.NumOrder).Select(n => n.Id).ToArray());
      var ids = Modules();
      Assert.Equal(3, ids.Length);
      Line("Drag RowPrototype(Clone)[2] RowPrototype(Clone)[4]");
      Assert.Equal(new[] { ids[1], ids[0], ids[2] }, Modules());

      // Return answers the log-out question: back at the login screen.
      Line("Click ProfileButton");
      Line("ProfileTab.ButtonLogOut");
      Line("Key Return");
      Assert.True(Shown<LoginTab>());
    }

    [Fact]
    public void EditorOnlyStudioGivesWayToTheEditorAfterLogin()
    {
      var account = Store.AddAccount(UniqueEmail(), Password, "Asha Rao", approved: true);
      Start(StudioScene.EditorOnlyName);

      LogIn(account.Email, Password);

      Assert.Equal(StudioScene.EditorName, SceneManager.GetActiveScene().name);
      Assert.True(Shown<MnkEditor>());
      Assert.Null(In<HomeController>());
      Assert.Null(In<Commerce>());
    }
  }
}
