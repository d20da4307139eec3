using System;
using UnityEngine;

/// <summary>
/// The start: builds the scene the program's main scene would hold (SceneBuilder), then runs frames
/// and reads device lines from standard input (see Device) until "quit", the end of input or the
/// program quitting.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        SceneBuilder.Build();
        Engine.RunFrame();
        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            if (!Device.Execute(line)) break;
        }
        return 0;
    }
}
