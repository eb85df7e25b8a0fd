/*
 * End-to-end tests of the game's flow, each starting from the main menu that the GameTest
 * constructor opens in a temporary save folder. They click menu buttons, hold inputs and advance
 * frames through Engine, then check the active scene, GameManager state and the JSON files written
 * into that folder. Settings at start and over a quit, new games, saving and loading, pausing, win
 * and loss counts, level exits, death, pickups, doors, interactables and dialog are covered. Every
 * test ends with AssertNoErrors, so any error the engine recorded along the way fails it.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using Xunit;
using L = Scenes.Level;

public class GameFlowTests : GameTest
{
    static string Scene => SceneManager.GetActiveScene().name;
    /// <summary>
    /// True when any speech bubble now in the scene shows exactly this text, so it checks what is
    /// being said at this moment.
    /// </summary>
    static bool Said(string s) => Object.FindObjectsOfType<SpeechBubble>().Any(b => b.text.text == s);
    /// <summary>
    /// Runs the start again in the same folder, so files written there before, such as
    /// Settings.json, are read as on a fresh launch; the two frames match the base constructor.
    /// </summary>
    void Restart() { Scenes.Begin(folder); Engine.Frames(2); }
    /// <summary>
    /// Opens the pause menu with Cancel and clicks the named button, failing the test if the click
    /// returns false, then gives three frames for its effect, such as a scene load.
    /// </summary>
    static void Pause(string button) { Press("Cancel"); Assert.True(Scenes.Click(button)); Engine.Frames(3); }

    [Fact]
    public void StartAppliesSettings()
    {
        // The settings file is written before Restart so that the start reads it; each value set
        // here is checked against engine state below.
        File.WriteAllText(SaveFile("Settings.json"), JsonUtility.ToJson(new SettingData
            { skipMenuAnim = true, pixelLightCount = 3, ambientBrightness = 0.5f, difficulty = 2, vignette = false, musicVolume = -10 }));
        Restart();
        Assert.Equal("MainMenu", Scene);
        Assert.True(File.Exists(SaveFile("TempSave.ken")));
        Assert.True(Scenes.Menu.mainMenu.mainMenuAnim.GetBool("Skip"));
        Assert.Equal(3, QualitySettings.pixelLightCount);
        Assert.Equal(0.5f, RenderSettings.ambientLight.r);
        // Difficulty 2 must select the very instance at index 2 of Game.difficulties, hence
        // Assert.Same rather than equal values.
        Assert.Same(Game.difficulties[2], Game.difficulty);
        Assert.True(SoundManager.sound.mixer.GetFloat("Music Volume", out float v) && v == -10);
        Game.postProcessing.profile.TryGetSettings(out Vignette vignette);
        Assert.False(vignette.enabled.value);
        AssertNoErrors();
    }

    [Fact]
    public void NewGameLoadsTheTutorial()
    {
        Data.keys = 3;
        Assert.True(Scenes.Click("New"));
        // One frame after the click, the loading screen and its progress text show before the
        // scene has changed.
        Engine.Frame();
        Assert.True(GameManager.gui.loading.activeSelf);
        Assert.StartsWith("Loading", GameManager.gui.progressText.text);
        Assert.True(Scenes.Click("New")); // a double click: both loads complete
        Engine.Frames(5);
        Assert.Equal("LEVEL TUTORIAL", Scene);
        Assert.False(GameManager.gui.loading.activeSelf);
        // The menu's GameManager is still the one in GameManager.control after the load.
        Assert.True(Game != null && Game == Scenes.Menu.gameManager);
        // The 3 keys set before clicking are gone, so New starts from fresh player data.
        Assert.Equal(0, Data.keys);
        AssertNoErrors();
    }

    [Fact]
    public void SaveHoldsEverything()
    {
        NewGame();
        Pause("Save");
        Pause("Save");
        SaveData s = ReadSave();
        Assert.InRange(s.player.time, 0, Time.time); // the time played, counted once
        // The counts of each save list right after a new game, in the order listed: 8 items, 1
        // enemy, 1 boss, 4 doors and so on.
        Assert.Equal(new[] { 8, 1, 1, 4, 1, 1, 2, 1, 2 }, new[] { s.items.Count, s.enemies.Count, s.bosses.Count, s.doors.Count,
            s.blastDoors.Count, s.destroyables.Count, s.throwables.Count, s.objects.Count, s.dialogs.Count });
        Assert.Equal("LEVEL TUTORIAL", s.player.scene);
        AssertNoErrors();
    }

    [Fact]
    public void LoadRestoresTheSavedGame()
    {
        // Takes the key, passes the door and stops at the special key before saving; the load must
        // bring back that position and key count.
        NewGame();
        Scenes.WalkTo(Scenes.At.Key);
        Press("Use");
        Scenes.WalkTo(Scenes.At.Door);
        Scenes.WalkTo(Scenes.At.SpecialKey);
        Pause("Save JSON");
        Pause("Main Menu");
        Assert.True(Scenes.Click("Load JSON"));
        Engine.Frames(6);
        Assert.Equal("LEVEL TUTORIAL", Scene);
        Assert.Equal(1, Data.keys);
        Assert.Equal(Scenes.At.SpecialKey, Player.transform.position.x, 0.5f);
        Press("Use");
        Engine.Frames(26);
        Press("Use");
        Assert.Equal(1, Data.specialKeys); // the scene's copy, removed by the load, is not taken too
        Assert.True(L.door.open && L.bossDoor.requireDeadBoss && !Game.loading);
        Assert.True(L.pistol == null);
        Item[] items = Object.FindObjectsOfType<Item>();
        // Items placed from the save carry the loaded flag, as the one with id 6 does.
        Assert.Contains(items, i => i.id == 6 && i.loaded);
        Assert.DoesNotContain(items, i => i.id == 0);
        AssertNoErrors();
    }

    [Fact]
    public void SettingsSurviveAQuit()
    {
        // Quit and then Restart in the same folder; the value is expected back from what the quit
        // wrote there.
        Game.settings.pixelLightCount = 7;
        Engine.Quit();
        Restart();
        Assert.Equal(7, Game.settings.pixelLightCount);
        AssertNoErrors();
    }

    [Fact]
    public void PauseMenu()
    {
        NewGame();
        Press("Cancel");
        // Cancel pauses by stopping time and showing the cursor and menu; a second Cancel resumes.
        Assert.True(Time.timeScale == 0 && Cursor.visible && L.pauseMenu.PauseMenu.activeSelf);
        Press("Cancel");
        Assert.True(Time.timeScale == 1 && !L.pauseMenu.PauseMenu.activeSelf);
        Pause("Go To Endless");
        // The scene change must undo the pause's stopped time as well as turning endless mode on.
        Assert.Equal(("LEVEL ENDLESS", 1f, true), (Scene, Time.timeScale, Game.endlessMode));
        Scenes.WalkTo(Scenes.At.Key);
        Press("Use");
        Assert.Equal(1, Data.keys);
        // Reload restarts the endless level from scratch, so the key just taken is lost.
        Pause("Reload");
        Assert.Equal("LEVEL ENDLESS", Scene);
        Assert.Equal(0, Data.keys);
        Pause("Main Menu");
        Assert.Equal(("MainMenu", false), (Scene, Game.endlessMode));
        AssertNoErrors();
    }

    [Fact]
    public void QuitSavesSettings()
    {
        Assert.True(Scenes.Click("Quit"));
        // Clicking Quit sets the engine's quit flag and writes Settings.json into the save folder.
        Assert.True(Engine.quit);
        Assert.True(File.Exists(SaveFile("Settings.json")));
        AssertNoErrors();
    }

    [Fact]
    public void WinsAndLossesAreCounted()
    {
        NewGame();
        // The second argument of GoToScene gives the outcome: 2 counts a death and 1 a win, each
        // resetting the other count, so the counts read (1, 0) after the death and (0, 1) after
        // the win.
        Game.StartCoroutine(Game.GoToScene("LEVEL TUTORIAL", 2));
        Engine.Frames(3);
        Assert.Equal((1, 0), (Data.deaths, Data.wins));
        Game.StartCoroutine(Game.GoToScene("LEVEL TUTORIAL", 1));
        Engine.Frames(3);
        Assert.Equal((0, 1), (Data.deaths, Data.wins));
        Game.StartCoroutine(Game.GoToScene("LEVEL TUTORIAL", 1));
        Engine.Frames(3);
        // After a second win, the temp save holds 2 wins.
        PlayerData temp = JsonUtility.FromJson<PlayerData>(File.ReadAllText(SaveFile("TempSave.ken")));
        Assert.Equal(2, temp.wins);
        Assert.InRange(temp.time, 0, Time.time); // the time played, counted once
        AssertNoErrors();
    }

    [Fact]
    public void NextLevelFadesToItsLevel()
    {
        NewGame();
        // Starts 3 units before the exit so the walk is short; the fade has begun by the time it
        // ends, and twenty more frames cover the fade and load.
        Player.transform.position = new Vector3(Scenes.At.Exit - 3, 0);
        SpriteRenderer fade = L.gui.fadeImage;
        Scenes.WalkTo(Scenes.At.Exit);
        Assert.True(fade.color.a > 0);
        Engine.Frames(20);
        Assert.Equal("LEVEL ENDLESS", Scene);
        Assert.True(Game.endlessMode);
        AssertNoErrors();
    }

    [Fact]
    public void DeathLoadsTheSaveOrRestartsEndless()
    {
        NewGame();
        Scenes.WalkTo(Scenes.At.Key);
        Press("Use");
        // The key is taken first, so the state restored after death can be told by the key count
        // and the player's position.
        bool died = false;
        Game.onDie.AddListener(() => died = true);
        Scenes.WalkTo(Scenes.At.Trap);
        Assert.True(died);
        Assert.Equal(0.3f, Time.timeScale);
        // A hundred frames after the trap, the player is back at the key with it in hand and time
        // at normal speed.
        Engine.Frames(100);
        Assert.Equal(1, Data.keys);
        Assert.Equal(Scenes.At.Key, Player.transform.position.x, 0.5f);
        Assert.Equal(1, Time.timeScale);
        // endless: a hard fall kills and the level restarts
        Game.StartCoroutine(Game.GoToScene("LEVEL ENDLESS"));
        Engine.Frames(3);
        Player2D old = Player;
        // Low health and a drop from 3 units up at 30 units a second make a hard fall; the endless
        // level restarts, destroying the old player object and restoring 100 health.
        Data.health = 20;
        Player.transform.position = new Vector3(0, 3);
        Player.GetComponent<Rigidbody2D>().velocity = new Vector2(0, -30);
        Engine.Frames(100);
        Assert.True(old == null);
        Assert.Equal(("LEVEL ENDLESS", 100), (Scene, Data.health));
        AssertNoErrors();
    }

    [Fact]
    public void EveryPickup()
    {
        NewGame();
        // Each of the 20 item prefabs is spawned on the player, given 26 frames, then taken with
        // Use; the asserts check the totals.
        for (int id = 0; id < 20; id++)
        {
            Object.Instantiate(Game.itemPrefabs[id], Player.transform.position, Quaternion.identity);
            Engine.Frames(26);
            Press("Use");
        }
        Assert.Equal((1, 1, 3, 8), (Data.keys, Data.specialKeys, Data.healAmmo, Data.gun));
        Assert.True(Data.hasCandle && Data.hasMedkit && Data.hasBat);
        Assert.Equal(new[] { 72, 144, 144, 78, 68, 320, 35, 600, 600 }, Data.ammo);
        Assert.True(Said("Laser Gun"));
        // One instance with id 2 stays in the scene with its disabled flag set rather than being
        // destroyed.
        Assert.Single(Object.FindObjectsOfType<Item>(), i => i.id == 2 && i.disabled);
        // The save file already holds gun 8, so a save was written during the pickups without Save
        // being clicked.
        Assert.Equal(8, ReadSave().player.gun);
        AssertNoErrors();
    }

    [Fact]
    public void Doors()
    {
        NewGame();
        Scenes.WalkTo(Scenes.At.Key);
        Press("Use");
        Scenes.WalkTo(Scenes.At.Door);
        Assert.True(L.door.open);
        // Closed and disabled, the door refuses Use with a message; once enabled again, Use opens
        // it.
        L.door.Close();
        L.door.Disable();
        Engine.Frames(26);
        Press("Use");
        Assert.False(L.door.open);
        Assert.True(Said("It's blocked from the other side."));
        L.door.Enable();
        Engine.Frames(26);
        Press("Use");
        Assert.True(L.door.open);
        Engine.Frames(26);
        Scenes.WalkTo(Scenes.At.LockedDoor);
        Assert.True(L.lockedDoor.open);
        // The locked door takes the key, and its open state is already in the save file.
        Assert.Equal(0, Data.keys);
        Assert.Contains(ReadSave().doors, d => d.name == "Locked Door" && d.open);
        Scenes.WalkTo(Scenes.At.BossDoor);
        Assert.False(L.bossDoor.open);
        Assert.True(Said("Kill the boss first."));
        AssertNoErrors();
    }

    [Fact]
    public void Interactables()
    {
        NewGame();
        Scenes.WalkTo(Scenes.At.Lever);
        Press("Use");
        // The lever switches to sprite 2, opens the blast door, plays item sound 1 on the player
        // and is saved at once.
        Assert.Same(L.lever.sprites[2], L.lever.GetComponent<SpriteRenderer>().sprite);
        Assert.True(L.blastDoor.open);
        Assert.Same(Player.itemSounds[1], Player.GetComponent<AudioSource>().clip);
        Assert.True(ReadSave().blastDoors[0].open);
        Scenes.WalkTo(Scenes.At.Npc);
        Press("Use");
        Engine.Frame();
        Assert.True(Game.talkingToNpc && Said("Hello there."));
        AssertNoErrors();
    }

    [Fact]
    public void Dialog()
    {
        NewGame();
        Player.transform.position = new Vector3(Scenes.At.Npc, 0);
        // Standing at the NPC, Use starts the dialog; five frames in, only its first line shows.
        Engine.Frame();
        Press("Use");
        Engine.Frames(5);
        Assert.True(Said("Hello there.") && !Said("Do you like it here?"));
        // After 220 more frames, the second line shows along with the two numbered answers.
        Engine.Frames(220);
        Assert.True(Said("Do you like it here?") && L.gui.answers.activeSelf);
        Assert.Equal("1. Yes\n2. No", L.gui.answersText.text);
        // Answer 1 raises reputation to 1 and hides the answers at once.
        Press("1");
        Assert.Equal(1, Data.reputation);
        Assert.False(L.gui.answers.activeSelf);
        Engine.Frames(150); // the answer's branch is said, and its end autosaves
        Assert.True(Said("Good to hear.") && Game.talkingToNpc);
        Assert.Equal(1, ReadSave().player.reputation);
        // With the save deleted, the ReadSave below can only read a file written by the voice's
        // dialog.
        File.Delete(SaveFile());
        // the voice's trigger dialog hands on to the NPC, removes itself and autosaves
        Scenes.WalkTo(Scenes.At.Voice);
        Engine.Frames(200);
        Assert.True(L.voice == null);
        Assert.Equal(1, ReadSave().player.reputation);
        AssertNoErrors();
    }
}
