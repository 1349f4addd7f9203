using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calrero.Data;
using Component_DorderiaEditor;
using Component_MnkEditor;
using Component_Zip;
using Example;
using UnityEngine;
using UnityEngine.Runtime;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
  /// <summary>
  /// Part 003's SongPackageEditor as the MnkEditor scene holds it, driven as a user does: typed lines (handlers, clicks, file
  /// dialog answers) and the widgets' values.
  /// </summary>
  [Collection("Engine")]
  public class EditorTests : IDisposable
  {
    private readonly string dir = Path.Combine(Path.GetTempPath(), "editor-" + Guid.NewGuid().ToString("N"));

    public EditorTests()
    {
      Engine.Reset();
      Directory.CreateDirectory(dir);
      MnkEditorScene.Register();
      SceneManager.LoadScene(MnkEditorScene.Name);
      Engine.RunFrames(2);
    }

    public void Dispose()
    {
      MnkEditorFileDialog.ChangeBlockerState = null;
      Engine.Reset();
      Directory.Delete(dir, true);
    }

    private static SongPackageEditor Editor => Object.FindObjectOfType<SongPackageEditor>();

    /// <summary>Runs a typed line and the frames its work takes (the MIDI tab waits 0.15 s before it fills).</summary>
    private static void Type(params string[] lines)
    {
      foreach (var line in lines)
      {
        InputDriver.Execute(line);
        Engine.RunFrames(15);
      }
    }

    private static T Widget<T>(string path) where T : Component
    {
      var names = path.Split('/');
      return Editor.GetComponentsInChildren<T>(true).First(c =>
      {
        var t = c.transform;
        for (var i = names.Length - 1; i >= 0; i--, t = t.parent)
          if (t == null || t.name != names[i]) return false;
        return true;
      });
    }

    private static string[] Findings() =>
      Widget<ValidateList>("Findings").GetComponentsInChildren<Text>().Select(t => t.text.Split(':')[1].Split('\n')[0].Trim()).ToArray();

    private string At(string name) => Path.Combine(dir, name);

    [Fact]
    public void SongDetailsAndArtworkComeBackAfterSaveAndOpen()
    {
      var image = new Texture2D(40, 20);
      image.SetPixels32(Enumerable.Repeat(new Color32(200, 30, 30, 255), 800).ToArray());
      File.WriteAllBytes(At("cover.png"), image.EncodeToPNG());

      Type("FileMenu.ButtonNew",
        "MetadataTab.InputFieldNameValueChanged Tum Hi Ho",
        "MetadataTab.InputFieldSingerValueChanged Arijit Singh",
        "MetadataTab.InputFieldLyricistValueChanged Mithoon",
        "MetadataTab.InputFieldDirectorValueChanged Mithoon",
        "MetadataTab.InputFieldMovieValueChanged Aashiqui 2",
        "MetadataTab.InputFieldYearValueChanged 2013",
        "MetadataTab.InputFieldProducerValueChanged Bhushan Kumar",
        "MetadataTab.DropdownLanguageValueChanged 1",
        "MetadataTab.DropdownGenreValueChanged 5",
        "MetadataTab.TogglePremiumValueChanged true",
        "MetadataTab.ButtonUploadArtwork", At("cover.png"),
        "FileMenu.ButtonSaveAs", At("song"),
        "FileMenu.ButtonClose");
      Assert.Null(Editor);

      Type("FileMenu.ButtonOpen", At("song.mnk"));

      var metaData = Editor.SongPackage.MetaData;
      Assert.Equal(("Tum Hi Ho", "Arijit Singh", "Mithoon", "Mithoon", "Aashiqui 2", "2013", "Bhushan Kumar", "English", "Pop", true),
        (metaData.SongName, metaData.Artist, metaData.Lyricist, metaData.MusicDirector, metaData.MovieName, metaData.Year,
          metaData.ProducerName, metaData.Language, metaData.Genre, metaData.IsPremium));
      // The form shows the opened package.
      Assert.Equal("Tum Hi Ho", Widget<InputField>("MetadataTab/Name").text);
      Assert.Equal("Pop", Widget<Dropdown>("MetadataTab/Genre").captionText.text);
      // The artwork is stored as a 256x256 JPEG and shown.
      var cover = Editor.SongPackage.CoverBytes;
      Assert.Equal(new byte[] { 0xff, 0xd8 }, cover.Take(2));
      var shown = (Texture2D)Widget<RawImage>("MetadataTab/Artwork").texture;
      Assert.Equal((256, 256), (shown.width, shown.height));
      Assert.True(Widget<RawImage>("MetadataTab/Artwork").gameObject.activeSelf);
    }

    [Fact]
    public void ValidateListsWhatANewPackageLacks()
    {
      Type("FileMenu.ButtonNew", "Click validate");

      Assert.Equal(new[] { "Song name", "Music director", "Artwork", "MIDI" }, Findings());
      Assert.False(Widget<Transform>("ValidateTab/Congratulations").gameObject.activeSelf);
      Assert.False(Editor.Validate());

      // Song details typed in go away from the list the next time the tab is shown.
      Type("Click metadata", "MetadataTab.InputFieldNameValueChanged Tum Hi Ho", "Click validate");
      Assert.Equal(new[] { "Music director", "Artwork", "MIDI" }, Findings());
    }
  }
}
