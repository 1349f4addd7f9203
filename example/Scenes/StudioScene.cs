// The studio's scenes (part 011), in their plainest form:
//
//   Studio: StudioController, whose Inspector holds the song package editor prefab (003's SongPackageEditor, as
//     MnkEditorScene builds it). At its start it loads CommerceMain (which loads CommerceLogin and CommerceHome) and hooks
//     the editor, its content class and the genre, language and tag lists into Commerce.
//   StudioEditorOnly: the same scene with the Inspector's "dorderiaEditorOnly" ticked: after login the studio gives way to
//     DorderiaEditor.
//   DorderiaEditor: the editor alone, with its file menu (part 010's scene, as MnkEditorScene builds it).
using Studio;
using UnityEngine;
using static Example.Inspector;
using UnityEngine.SceneManagement;

namespace Example
{
  public static class StudioScene
  {
    public const string Name = "Studio";
    public const string EditorOnlyName = "StudioEditorOnly";
    public const string EditorName = "DorderiaEditor";

    public static void Register()
    {
      SceneBuilders.Register(Name, () => Build(false));
      SceneBuilders.Register(EditorOnlyName, () => Build(true));
      SceneBuilders.Register(EditorName, MnkEditorScene.Build);
    }

    private static void Build(bool editorOnly)
    {
      var controller = new GameObject("StudioController").AddComponent<StudioController>();
      Set(controller, "songPackagePrefab", MnkEditorScene.BuildSongPackageEditor().gameObject);
      Set(controller, "dorderiaEditorOnly", editorOnly);
    }
  }
}
