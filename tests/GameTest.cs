// The tests' start: each test plays the start's scenes on a cleared engine, in its own temporary save folder.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests share static state through GameManager.control and Scenes.Level, which is why the assembly
/// runs its tests one at a time.
/// </summary>
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own folder, which Dispose
    /// deletes.
    /// </summary>
    protected readonly string folder = Directory.CreateTempSubdirectory("game").FullName;

    protected GameTest()
    {
        Scenes.Begin(folder);
        Engine.Frames(2);
    }

    public void Dispose()
    {
        Engine.Reset();
        Directory.Delete(folder, true);
    }

    protected static GameManager Game => GameManager.control;
    protected static PlayerData Data => GameManager.control.playerData;
    protected static Player2D Player => Scenes.Level.player;

    protected string SaveFile(string name = "Save.ken") => Path.Combine(folder, name);

    protected SaveData ReadSave(string name = "Save.ken") => JsonUtility.FromJson<SaveData>(File.ReadAllText(SaveFile(name)));

    protected static void NewGame()
    {
        Assert.True(Scenes.Click("New"));
        Engine.Frames(4);
    }

    // Holds these buttons or keys for n frames, then lets go for a frame.
    protected static void Hold(int n, params string[] held)
    {
        Engine.Hold(held);
        Engine.Frames(n);
        Engine.ClearInput();
        Engine.Frame();
    }

    protected static void Press(params string[] held) => Hold(1, held);

    protected static void AssertNoErrors() => Assert.Empty(Engine.errors);
}
