// The scenes of the program, each made by a builder in this folder (what Unity's scene files hold).
namespace Example
{
  public static class Scenes
  {
    public static void RegisterAll()
    {
      MnkEditorScene.Register();
      CommerceScenes.Register();
      StudioScene.Register();
    }
  }
}
