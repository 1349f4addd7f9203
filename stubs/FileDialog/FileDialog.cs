// Stand-in for the operating system's file dialogs (Component_FileDialog.FileDialog): a dialog is a prompt on standard output, answered by the next line of standard input (through the engine stand-in's input driver).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Runtime;

namespace Component_FileDialog
{
  /// <summary>
  /// Each call opens a dialog and returns at once; the callback runs later, when the input driver
  /// takes the next line of standard input as the answer (InputDriver.AwaitLine). Dialogs opened
  /// together are answered in order, one line each.
  ///
  /// The answer line is the chosen path, relative paths taken from the starting directory (else
  /// the current one); an empty line cancels (null, or an empty array for OpenMultipleFiles).
  /// OpenMultipleFiles takes several paths separated by ';'. SaveSingleFile adds the first
  /// extension to a name typed without one, as the system's save dialog does.
  /// </summary>
  public static class FileDialog
  {
    private static readonly object Gate = new object();
    private static readonly Queue<Action<string>> Open = new Queue<Action<string>>();

    static FileDialog()
    {
      // A reset world has no open dialogs (the driver forgets its request too).
      Engine.WorldReset += () => { lock (Gate) Open.Clear(); };
    }

    public static void OpenSingleFile(string title, string startingDirectory, string[] extensions, string buttonName, Action<string> callback)
    {
      Show("Open", title, null, startingDirectory, null, extensions, buttonName, false,
        line => callback?.Invoke(line.Length == 0 ? null : Resolve(startingDirectory, line)));
    }

    public static void OpenMultipleFiles(string title, string startingDirectory, string[] extensions, string buttonName, Action<string[]> callback)
    {
      Show("Open", title, null, startingDirectory, null, extensions, buttonName, true,
        line => callback?.Invoke(line.Split(';')
          .Select(p => p.Trim().Trim('"'))
          .Where(p => p.Length > 0)
          .Select(p => Resolve(startingDirectory, p))
          .ToArray()));
    }

    public static void SaveSingleFile(string title, string message, string startingDirectory, string defaultName, string[] extensions, string buttonName, Action<string> callback)
    {
      Show("Save", title, message, startingDirectory, defaultName, extensions, buttonName, false, line =>
      {
        if (line.Length == 0)
        {
          callback?.Invoke(null);
          return;
        }
        var extension = extensions?.FirstOrDefault(e => !string.IsNullOrEmpty(e));
        if (extension != null && !Path.HasExtension(line))
          line += "." + extension.TrimStart('.');
        callback?.Invoke(Resolve(startingDirectory, line));
      });
    }

    /// <summary>
    /// The driver's next line closes the oldest open dialog, which calls back; a dialog still
    /// open asks for the line after it.
    /// </summary>
    private static void OnLine(string line)
    {
      Action<string> answer;
      lock (Gate)
      {
        if (Open.Count == 0)
          return;
        answer = Open.Dequeue();
        if (Open.Count > 0)
          InputDriver.AwaitLine(OnLine);
      }
      // An exception of the callback is logged, as the engine logs one thrown by a handler, and the program goes on.
      try
      {
        answer(line.Trim().Trim('"'));
      }
      catch (Exception e)
      {
        Debug.LogException(e);
      }
    }

    private static void Show(string kind, string title, string message, string startingDirectory, string defaultName,
      string[] extensions, string buttonName, bool multiple, Action<string> answer)
    {
      var filter = extensions == null ? "" : string.Join(" ", extensions.Where(e => !string.IsNullOrEmpty(e)).Select(e => "*." + e.TrimStart('.')));
      var prompt = "[FileDialog] " + kind + " \"" + title + "\"";
      if (!string.IsNullOrEmpty(message))
        prompt += " - " + message;
      if (filter.Length > 0)
        prompt += " (" + filter + ")";
      if (!string.IsNullOrEmpty(defaultName))
        prompt += " default: " + defaultName;
      prompt += " [" + buttonName + "]: type the path" + (multiple ? "s separated by ';'" : "") + ", or an empty line to cancel";

      lock (Gate)
      {
        Open.Enqueue(answer);
        InputDriver.AwaitLine(OnLine);
      }
      Debug.Log(prompt);
    }

    private static string Resolve(string startingDirectory, string path)
    {
      var directory = string.IsNullOrEmpty(startingDirectory) ? Directory.GetCurrentDirectory() : startingDirectory;
      return Path.GetFullPath(Path.Combine(directory, path));
    }
  }
}
