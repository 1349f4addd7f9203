// The start: does Unity's part and no more. It registers the builders of the scenes that the code loads, loads the
// first scene named on its command line (the rest of the line is the program's own arguments), and runs the frame
// loop until standard input ends or the program calls Application.Quit.
using System;
using System.Linq;
using UnityEngine.Runtime;
using UnityEngine.SceneManagement;

namespace Example
{
  public static class Program
  {
    public static int Main(string[] args)
    {
      Scenes.RegisterAll();

      if (args.Length == 0 || !SceneBuilders.Names.Contains(args[0]))
      {
        Console.Error.WriteLine("usage: example <scene> [arguments]; scenes: " + string.Join(", ", SceneBuilders.Names));
        return 2;
      }

      SceneManager.LoadScene(args[0]);
      Engine.Run(Console.In);
      return 0;
    }
  }
}
