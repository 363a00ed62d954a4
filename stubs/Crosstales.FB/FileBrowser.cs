// Stand-in for the Crosstales file browser plug-in: a dialog prints its title and takes the next
// input line as the answer (one path, or several separated by "|"); an empty line cancels.
using System;
using System.Linq;

namespace Crosstales.FB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;
        public ExtensionFilter(string name, params string[] extensions) { Name = name; Extensions = extensions; }
    }

    public static class FileBrowser
    {
        static string[] Ask(string title, string detail)
        {
            Console.WriteLine("[dialog] " + title + " (" + detail + ")");
            string line = Console.ReadLine();
            return string.IsNullOrWhiteSpace(line) ? new string[0] : line.Split('|').Select(p => p.Trim()).ToArray();
        }

        public static string[] OpenFiles(string title, string directory, params string[] extensions)
        {
            return Ask(title, directory + "; " + string.Join(", ", extensions));
        }

        public static string OpenSingleFolder(string title, string directory)
        {
            return Ask(title, directory).FirstOrDefault() ?? "";
        }

        public static string SaveFile(string title, string directory, string defaultName, params ExtensionFilter[] extensions)
        {
            return Ask(title, directory + "; " + defaultName + "; " + string.Join(", ", extensions.SelectMany(e => e.Extensions))).FirstOrDefault() ?? "";
        }
    }
}
