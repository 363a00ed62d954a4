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
                Console.WriteLine("unknown command: " + words[0]);
                break;
        }
        return true;
    }
}
