// Stand-in for the OS file dialog plug-in: the next line of standard input is the chosen path (an empty line or the end cancels).
using System;
using System.IO;
using System.Linq;

namespace Component_FileDialog
{
    public static class FileDialog
    {
        /// <summary>Where the answers are read from; standard input unless set (tests set a reader of their own).</summary>
        public static TextReader Input { get; set; }

        /// <summary>Calls back with the chosen file's path, or null when cancelled.</summary>
        public static void OpenSingleFile(string title, string startDirectory, string[] extensions, string buttonText, Action<string> callback)
        {
            var line = Ask("Open file", title, extensions);
            callback?.Invoke(string.IsNullOrEmpty(line) ? null : line);
        }

        /// <summary>Paths are separated by '|' on the line; calls back with an empty array when cancelled.</summary>
        public static void OpenMultipleFiles(string title, string startDirectory, string[] extensions, string buttonText, Action<string[]> callback)
        {
            var line = Ask("Open files", title, extensions);
            callback?.Invoke(string.IsNullOrEmpty(line)
                ? new string[0]
                : line.Split('|').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray());
        }

        /// <summary>Calls back with the path to save to (the default name in the start folder for a line "."), or null when cancelled.</summary>
        public static void SaveSingleFile(string title, string message, string startDirectory, string defaultName, string[] extensions,
            string buttonText, Action<string> callback)
        {
            var line = Ask("Save file", title, extensions);
            if (line == ".")
            {
                line = Path.Combine(startDirectory ?? string.Empty, defaultName ?? string.Empty);
            }

            callback?.Invoke(string.IsNullOrEmpty(line) ? null : line);
        }

        private static string Ask(string kind, string title, string[] extensions)
        {
            Console.Out.WriteLine(kind + ": " + title + (extensions != null && extensions.Length > 0 ? " (" + string.Join(", ", extensions) + ")" : ""));
            return (Input ?? Console.In).ReadLine()?.Trim();
        }
    }
}
