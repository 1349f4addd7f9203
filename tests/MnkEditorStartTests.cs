/*
 * Runs the example program as a child dotnet process with the MnkEditor scene and feeds it typed
 * command lines on standard input. It then reads back everything it printed. Each test gets its
 * own fresh temp folder: the constructor creates it, Dispose deletes it recursively, and Start
 * uses it as both the working directory and the root of the persistent data path. Write builds a
 * song package there before a run, and Read opens it afterwards, so a test can check what the
 * editor left on disk.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Calrero.Data;
using Component_Zip;
using Xunit;

namespace Tests
{
  /// <summary>
  /// The standalone editor as README starts it: the example program with the scene MnkEditor (and a .mnk path), driven by typed
  /// lines on standard input; the window's title comes out as "[Window] ..." lines of the user32 stand-in.
  /// </summary>
  public class MnkEditorStartTests : IDisposable
  {
    private readonly string dir = Path.Combine(Path.GetTempPath(), "mnkeditor-start-" + Guid.NewGuid().ToString("N"));

    public MnkEditorStartTests() { Directory.CreateDirectory(dir); }

    public void Dispose() { Directory.Delete(dir, true); }

    /// <summary>The example program built beside the tests (tests/bin/Config/tfm -> example/bin/Config/tfm).</summary>
    private static string ExamplePath()
    {
      // AppContext.BaseDirectory ends with a separator; trimming it makes DirectoryInfo name the
      // framework folder itself. Four Parents up (configuration, bin, tests) is the folder holding
      // both projects. For example, .../tests/bin/Debug/net8.0/ yields
      // .../example/bin/Debug/net8.0/example.dll.
      var tfm = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
      var root = tfm.Parent.Parent.Parent.Parent.FullName;
      return Path.Combine(root, "example", "bin", tfm.Parent.Name, tfm.Name, "example.dll");
    }

    private (string[] titles, string output, string errors) Start(string arguments, params string[] lines)
    {
      // When the tests run under the dotnet CLI, DOTNET_HOST_PATH names its host; otherwise
      // "dotnet" is looked up on the PATH.
      var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
      {
        WorkingDirectory = dir,
        RedirectStandardInput = true,
        RedirectStandardOutput = true,
        RedirectStandardError = true,
        UseShellExecute = false,
      };
      info.ArgumentList.Add("exec");
      info.ArgumentList.Add(ExamplePath());
      // The scene name always comes first, and an empty arguments string leaves only "MnkEditor"
      // after Trim. Splitting on single spaces means a path containing a space would become two
      // arguments.
      foreach (var argument in ("MnkEditor " + arguments).Trim().Split(' '))
        info.ArgumentList.Add(argument);
      info.Environment["UNITY_PERSISTENT_DATA_PATH"] = Path.Combine(dir, "data");
      info.Environment["UNITY_PRODUCT_NAME"] = "Mnk Editor";
      info.Environment.Remove("UNITY_STREAMING_ASSETS_PATH");
      using (var process = Process.Start(info))
      {
        // Standard error is drained asynchronously while stdin is written and stdout is read to
        // the end, so a full error pipe cannot block the child while the test waits on stdout.
        var errors = process.StandardError.ReadToEndAsync();
        foreach (var line in lines)
          process.StandardInput.WriteLine(line);
        // Closing stdin gives the child end of input after the last typed line; ReadToEnd below
        // only returns once the child closes its stdout.
        process.StandardInput.Close();
        var output = process.StandardOutput.ReadToEnd();
        Assert.True(process.WaitForExit(60000));
        // "[Window] " is 9 characters, so Substring(9) keeps just the title; TrimEnd('\r') drops
        // the carriage return left when output lines end in CRLF.
        var titles = output.Split('\n').Where(l => l.StartsWith("[Window] ")).Select(l => l.Substring(9).TrimEnd('\r')).ToArray();
        return (titles, output, errors.Result);
      }
    }

    private SongPackage Read(string name) => SongPackage.Open(new ZipReader(Path.Combine(dir, name), dir));

    private void Write(string name, string songName)
    {
      var package = SongPackage.Create();
      package.MetaData.SongName = songName;
      package.Save(new ZipWriter(Path.Combine(dir, name)));
    }

    [Fact]
    public void PathOnTheCommandLineOpensAtStartAndAnEmptyLineAtAFileDialogCancelsIt()
    {
      Write("song.mnk", "Kal Ho Naa Ho");

      // The empty lines answer the dialogs that Save and Open raise. The final edit only happens
      // after both are dismissed.
      var (titles, output, errors) = Start("song.mnk",
        "FileMenu.ButtonNew",
        "MetadataTab.InputFieldNameValueChanged Draft",
        "FileMenu.ButtonSave",
        "",
        "FileMenu.ButtonOpen",
        "",
        "MetadataTab.InputFieldLyricistValueChanged Javed Akhtar");

      Assert.Equal("", errors);
      // Save of a file without a path asks for one (Save As); both dialogs were shown and cancelled.
      Assert.Contains("[FileDialog] Save \"Save As\"", output);
      Assert.Contains("[FileDialog] Open \"Open\"", output);
      // Only the original file exists, and its song name is unchanged, so neither the cancelled
      // Save As nor the later edits wrote anything.
      Assert.Equal(new[] { "song.mnk" }, Directory.GetFiles(dir).Select(Path.GetFileName));
      Assert.Equal("Kal Ho Naa Ho", Read("song.mnk").MetaData.SongName);
      Assert.Equal(new[] { "song.mnk - Mnk Editor", "Untitled - Mnk Editor" }, titles);
    }
  }
}
