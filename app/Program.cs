using System;
using UnityEngine;

/// <summary>
/// The start: builds the scene, then runs frames, one input command between two frames, until
/// "quit" or the end of the input.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        Scene.Build();
        Engine.Step();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (!Commands.Run(line)) break;
            Engine.Step();
        }
        return 0;
    }
}
