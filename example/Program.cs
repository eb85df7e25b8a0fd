// The start: loads the game's first scene and plays it from standard input, one line a frame (see Scenes.Play).
//   dotnet run --project example [save folder]
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string folder = Path.GetFullPath(args.Length > 0 ? args[0] : Directory.GetCurrentDirectory());
        Directory.CreateDirectory(folder);
        Application.persistentDataPath = folder;

        Scenes.Register();
        Engine.LoadScene("MainMenu");

        string line;
        while (!Engine.quit && (line = Console.ReadLine()) != null)
            if (!Scenes.Play(line)) Console.Error.WriteLine("Not understood: " + line);

        // The end of the input quits the game as closing its window would (OnApplicationQuit saves the settings)
        if (!Engine.quit) Engine.Quit();
        return 0;
    }
}
