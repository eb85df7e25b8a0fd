/*
 * Checks rules that span scenes or systems: what doors demand, how losses and wins move the
 * difficulty, that endless mode never saves, that a handed-on dialog keeps the player talking, and
 * that Load without a save starts fresh. GoTo moves scenes as a win, a loss or a plain move, and
 * UseAt walks to a spot and waits before using it.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using L = Scenes.Level;

public class RuleTests : GameTest
{
    static float[] Multipliers(Difficulty d) =>
        new[] { d.enemyDamageMultiplier, d.enemyHealthMultiplier, d.enemySpeedMultiplier, d.playerSpeedMultiplier };

    static void GoTo(string scene, int type = 0)
    {
        Game.StartCoroutine(Game.GoToScene(scene, type));
        Engine.Frames(3);
    }

    static void UseAt(float x)
    {
        Scenes.WalkTo(x);
        Engine.Frames(26);
        Press("Use");
    }

    [Fact]
    public void LockedDoorNeedsAKeyAndSpecialDoorASpecialKey()
    {
        NewGame();
        UseAt(Scenes.At.LockedDoor);
        Data.keys = 1;
        // A key alone does not open the special door; both doors stay shut, play sound 1 and leave
        // the key count as it was.
        UseAt(Scenes.At.SpecialDoor);
        foreach (Door d in new[] { L.lockedDoor, L.specialDoor })
            Assert.True(!d.open && d.GetComponent<AudioSource>().clip == d.sounds[1]);
        Assert.Equal((1, 0), (Data.keys, Data.specialKeys));
        AssertNoErrors();
    }

    [Fact]
    public void DynamicDifficultyFollowsLossesAndWins()
    {
        NewGame();
        float[] easy = Multipliers(Game.difficulties[0]), hard = Multipliers(Game.difficulties[2]);
        // Two losses in a row drop the difficulty to the easy multipliers, and two wins then raise
        // it to the hard ones.
        GoTo("LEVEL TUTORIAL", 2);
        GoTo("LEVEL TUTORIAL", 2);
        Assert.Equal(easy, Multipliers(Game.difficulty));
        GoTo("LEVEL TUTORIAL", 1);
        GoTo("LEVEL TUTORIAL", 1);
        Assert.Equal(hard, Multipliers(Game.difficulty));
        AssertNoErrors();
    }

    [Fact]
    public void NothingIsSavedInEndlessMode()
    {
        NewGame();
        GoTo("LEVEL ENDLESS");
        Scenes.WalkTo(Scenes.At.Key);
        Press("Use");
        Assert.Equal(1, Data.keys);
        Press("Cancel");
        // In endless mode, the Save JSON button writes neither save file.
        Assert.True(Scenes.Click("Save JSON"));
        Assert.False(File.Exists(SaveFile()));
        Assert.False(File.Exists(SaveFile("Save.ken.json")));
        AssertNoErrors();
    }

    [Fact]
    public void HandedOnDialogKeepsThePlayerTalking()
    {
        NewGame();
        Data.gun = 0;
        Press("2");
        Player.transform.position = new Vector3(Scenes.At.Npc, 0);
        // The voice's dialog hands on to the NPC, and 400 frames later its answers are up while
        // the player is still talking.
        Scenes.WalkTo(Scenes.At.Voice);
        Engine.Frames(400);
        Assert.True(L.gui.answers.activeSelf && Game.talkingToNpc);
        Press("1"); // answers, and leaves the pistol in hand
        Assert.Equal((1, 1), (Data.reputation, Player.equipped));
        AssertNoErrors();
    }

    [Fact]
    public void LoadWithoutASaveStartsANewGame()
    {
        // Load with no save file acts as New: the tutorial loads and the keys set before are
        // reset.
        Data.keys = 2;
        Assert.True(Scenes.Click("Load"));
        Engine.Frames(4);
        Assert.Equal("LEVEL TUTORIAL", SceneManager.GetActiveScene().name);
        Assert.Equal(0, Data.keys);
        Assert.False(Game.loading);
        AssertNoErrors();
    }
}
