using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The input commands: each stands for what the user did with the mouse and the keyboard.
/// </summary>
public static class Commands
{
    /// <summary>Runs one command line; false when the program is to close.</summary>
    public static bool Run(string line)
    {
        string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        string rest = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "quit":
                return false;
            case "screen":
                Console.Write(ScreenText.Render());
                break;
            case "wait":
                Engine.Run(float.Parse(rest, CultureInfo.InvariantCulture));
                break;
            default:
                if (Pointer.Handle(words[0], rest)) break;
                Console.WriteLine("unknown command: " + words[0]);
                break;
        }
        return true;
    }

    /// <summary>The active GameObject named so, or found by a "/"-separated path of names.</summary>
    public static GameObject Find(string path)
    {
        string[] names = path.Split('/');
        foreach (GameObject g in Engine.AllObjects())
        {
            if (!g.activeInHierarchy || g.name != names[names.Length - 1]) continue;
            Transform t = g.transform;
            int i = names.Length - 1;
            while (i > 0 && t.parent != null)
            {
                t = t.parent;
                if (t.name == names[i - 1]) i--;
            }
            if (i == 0) return g;
        }
        Console.WriteLine("no such object: " + path);
        return null;
    }
}
