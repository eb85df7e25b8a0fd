/*
 * Each test starts a new game and drives the player with held buttons, axis values and a mouse
 * position through Engine, reaching level objects through Scenes.Level and walking to spots named
 * in Scenes.At. The helpers below shorten the common steps: arming a gun, applying an axis for one
 * frame, reading the player's audio sources and counting spawned objects by name.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using At = Scenes.At;
using L = Scenes.Level;

public class PlayerTests : GameTest
{
    /// <summary>
    /// The player has several AudioSources; these tests read index 0 for the empty-gun click, 1 for
    /// footsteps and 2 for shots.
    /// </summary>
    static AudioSource Src(int i) => Player.GetComponents<AudioSource>()[i];
    /// <summary>
    /// Counts scene objects by name, used for spawned clones such as "Bullet(Clone)".
    /// </summary>
    static int Count(string name) => Object.FindObjectsOfType<Transform>().Count(t => t.name == name);

    /// <summary>
    /// Sets the gun and its clip directly, equips it with the 2 key and waits 15 frames for it to
    /// settle.
    /// </summary>
    static void Arm(int gun, int inClip)
    {
        Data.gun = gun;
        Data.ammoInClip[gun] = inClip;
        Press("2");
        Engine.Frames(15);
    }

    /// <summary>
    /// Applies an axis value for exactly one frame, then clears all input.
    /// </summary>
    static void Axis(string name, float v)
    {
        Engine.SetAxis(name, v);
        Engine.Frame();
        Engine.ClearInput();
    }

    [Fact]
    public void Notes()
    {
        NewGame();
        Scenes.WalkTo(At.Note);
        Press("Use");
        Assert.True(L.gui.note.activeSelf);
        Assert.Equal("A Note", L.gui.noteTitle.text);
        Assert.Equal(L.note.body, L.gui.noteBody.text);
        // Moving 3 units past the note closes it again.
        Scenes.WalkTo(At.Note + 3);
        Assert.False(L.gui.note.activeSelf);
        AssertNoErrors();
    }

    [Fact]
    public void Equip()
    {
        NewGame();
        // Pressing 1 with nothing owned leaves nothing equipped, shown as -1.
        Press("1");
        Assert.Equal(-1, Player.equipped);
        Data.hasCandle = Data.hasMedkit = true;
        Data.gun = 0;
        // Keys map to items: 2 to the gun (1), 3 to the medkit (2) and 1 to the candle (0); after
        // each press, only that item's icon shows.
        foreach (var (key, id) in new[] { ("2", 1), ("3", 2), ("1", 0) })
        {
            Press(key);
            Assert.Equal(id, Player.equipped);
            Assert.Equal(new[] { id }, Enumerable.Range(0, 3).Where(i => L.gui.itemIcons[i].activeSelf));
        }
        // Scrolling up from the candle moves to item 1, and down on the vertical axis moves back
        // to 0.
        Axis("Mouse ScrollWheel", 1);
        Assert.Equal(1, Player.equipped);
        Axis("Vertical", -1);
        Assert.Equal(0, Player.equipped);
        Data.hasMedkit = false;
        Press("3"); // not owned: the candle is put away and no icon shows
        Assert.DoesNotContain(L.gui.itemIcons, i => i.activeSelf);
        AssertNoErrors();
    }

    [Fact]
    public void Heal()
    {
        NewGame();
        // After the wound the player has 60 health; the medkit's heal then gives 60 + 50 = 110,
        // cut to 100, and uses up the heal charge.
        Scenes.WalkTo(At.Wound);
        Assert.Equal(60, Data.health);
        Scenes.WalkTo(At.Bandage);
        Press("Use");
        Scenes.WalkTo(At.Medkit);
        Press("Use");
        Engine.Frames(60);
        Press("Fire1");
        Assert.Equal((100, 0), (Data.health, Data.healAmmo)); // 50 a heal, up to the cap
        AssertNoErrors();
    }

    [Fact]
    public void Guns()
    {
        NewGame();
        Scenes.WalkTo(At.Pistol);
        Press("Use");
        // Taking the pistol raises camera 1's priority to 11 and brings up a line renderer.
        Assert.Equal(11, L.gui.cameras[1].Priority);
        Assert.NotNull(Object.FindObjectOfType<LineRenderer>());
        Engine.Frames(30);
        // The pistol's clip starts empty, so firing plays the Empty clip on source 0.
        Press("Fire1");
        Assert.Equal("Empty", Src(0).clip.name);
        Data.ammoInClip[0] = 8;
        // Near the enemy, one shot spends one round, plays Shot, sets a recoil offset, puts the
        // enemy on cooldown and spawns one bullet, flash and casing.
        Scenes.WalkTo(At.Enemy - 8);
        Press("Fire1");
        Assert.Equal(7, Data.ammoInClip[0]);
        Assert.Equal("Shot", Src(2).clip.name);
        Assert.True(Player.shotOffset > 0);
        Assert.True(L.enemy.cooldown > 0);
        foreach (string n in new[] { "Bullet(Clone)", "Muzzle Flash(Clone)", "Bullet Casing(Clone)" }) Assert.Equal(1, Count(n));
        // Gun 2 fires three rounds for one press, 24 down to 21; holding fire on gun 1 for 25
        // frames fires 3 to 6 rounds from 30.
        Arm(2, 24);
        Press("Fire1");
        Engine.Frames(20);
        Assert.Equal(21, Data.ammoInClip[2]);
        Arm(1, 30);
        Hold(25, "Fire1");
        Assert.InRange(Data.ammoInClip[1], 24, 27);
        // Aiming at the top-right corner of 1920x1080 and then of 1366x768 must give the same arm
        // direction to two places.
        Engine.mouse = new Vector3(1920, 1080);
        Hold(40, "Aim");
        float up = Player.arms.right.y;
        (Screen.width, Screen.height, Engine.mouse) = (1366, 768, new Vector3(1366, 768)); // the same corner of another screen
        Hold(40, "Aim");
        Assert.Equal(up, Player.arms.right.y, 2);
        AssertNoErrors();
    }

    [Fact]
    public void ReloadStopsWhenTheGunIsPutAway()
    {
        NewGame();
        // Gun 3 loads one round at a time; putting it away with 1 after 28 frames stops the reload
        // at 2 loaded, leaving 36 - 2 = 34.
        Data.ammo[3] = 36;
        Arm(3, 0);
        Press("Reload");
        Engine.Frames(28);
        Press("1");
        Engine.Frames(100);
        Assert.Equal(2, Data.ammoInClip[3]);
        Assert.Equal(34, Data.ammo[3]);
        AssertNoErrors();
    }

    [Fact]
    public void Bat()
    {
        NewGame();
        Data.hasBat = true;
        // The bat swing turns the enemy bullet's vertical speed to 5, and the bullet is gone 55
        // frames later with health still at 100.
        EnemyBullet bullet = Scenes.EnemyBullet(new Vector3(1.8f, 1), 180, 5);
        Press("Middle Mouse");
        Assert.Equal(5, bullet.rb.velocity.y, 3);
        Engine.Frames(55);
        Assert.True(!bullet);
        Assert.Equal(100, Data.health);
        // From 1.5 units away, a swing destroys the destroyable and kills the enemy.
        Scenes.WalkTo(At.Destroyable - 1.5f);
        Press("Middle Mouse");
        Assert.True(!L.destroyable);
        Scenes.WalkTo(At.Enemy - 1.5f);
        Press("Middle Mouse");
        Assert.True(L.enemy.dead);
        GameObject boss = L.boss.gameObject;
        Scenes.WalkTo(At.Boss - 2);
        // Three swings, 20 frames apart, kill the boss, and its object is removed 50 frames later.
        for (int i = 0; i < 3; i++)
        {
            Press("Middle Mouse");
            if (i == 0) Assert.Equal(12, L.boss.health); // 19 rays hit, 2 each
            Engine.Frames(20);
        }
        Assert.Equal(1, Data.bossesKilled);
        Engine.Frames(50);
        Assert.True(!boss);
        AssertNoErrors();
    }

    [Fact]
    public void Throwables()
    {
        NewGame();
        Throwable t = L.throwable;
        Scenes.WalkTo(At.HeavyThrowable);
        Press("Use");
        Assert.True(Player.thrower.heavy);
        // A heavy throwable is held one unit above the arms, and pressing down drops it.
        Assert.Equal(Player.arms.position.y + 1, Player.thrower.transform.position.y, 3);
        Axis("Vertical", -1);
        Assert.Null(Player.thrower);
        Scenes.WalkTo(At.Throwable);
        Press("Use");
        // The light throwable tilts toward the mouse at the screen corner, with its direction's y
        // between 0.2 and 0.6.
        Assert.Same(t, Player.thrower);
        Engine.mouse = new Vector3(1920, 1080);
        Engine.Frames(2);
        Assert.InRange(t.transform.right.y, 0.2f, 0.6f);
        float up = t.transform.right.y;
        (Screen.width, Screen.height, Engine.mouse) = (1366, 768, new Vector3(1366, 768)); // not a multiple of the 480x270 view
        Engine.Frames(2);
        Assert.Equal(up, t.transform.right.y, 3);
        // Fire throws it forward with its collider on again and the player's hands empty.
        Press("Fire1");
        Assert.Null(Player.thrower);
        Assert.True(t.GetComponent<Rigidbody2D>().velocity.x > 0);
        Assert.True(t.GetComponent<Collider2D>().enabled);
        AssertNoErrors();
    }

    [Fact]
    public void Destroyables()
    {
        NewGame();
        Destroyable d = L.destroyable;
        SpriteRenderer bar = d.transform.GetChild(1).GetComponent<SpriteRenderer>();
        // Damage of 40 and then 60 destroys it, so the bar shows what is left out of 100: 60/100 =
        // 0.6 after the first hit.
        d.Damage(40);
        Engine.Frame();
        Assert.Equal(0.6f, bar.size.x, 3);
        // The killing hit disables the collider at once and pushes the movable object right; the
        // destroyable is gone next frame with one debris object spawned.
        d.Damage(60);
        Assert.False(d.GetComponent<Collider2D>().enabled);
        Assert.True(L.movable.GetComponent<Rigidbody2D>().velocity.x > 0);
        Engine.Frame();
        Assert.True(!d);
        Assert.Equal(1, Count("Debris(Clone)"));
        AssertNoErrors();
    }

    [Fact]
    public void EnemiesAndBosses()
    {
        NewGame();
        Enemy e = L.enemy;
        // A long cooldown keeps the enemy from attacking, so only its walk toward the player
        // shows: it faces left and moves left of its start.
        e.cooldown = 100;
        Engine.Frames(10);
        Assert.Equal(-1, e.transform.localScale.x);
        Assert.True(e.transform.position.x < At.Enemy);
        e.Damage(20);
        Assert.True(e.dead);
        // Fifty damage kills the boss, counting the kill and adding DeadBoss; the save that
        // follows marks the enemy dead and has no boss entry, and the boss door opens.
        L.boss.Damage(50);
        Assert.Equal(1, Data.bossesKilled);
        Assert.NotNull(L.boss.GetComponent<DeadBoss>());
        Game.Save(false);
        Assert.True(ReadSave().enemies[0].dead);
        Assert.Empty(ReadSave().bosses);
        Scenes.WalkTo(At.BossDoor);
        Assert.True(L.bossDoor.open);
        AssertNoErrors();
    }

    [Fact]
    public void Movement()
    {
        // Difficulty 0 is set before the new game takes it up; 51 frames of full input reach a
        // speed of 12 and about 12 units.
        Game.settings.difficulty = 0;
        NewGame();
        Engine.SetAxis("Horizontal", 1);
        Engine.Frames(51);
        Assert.Equal(12, Player.GetComponent<Rigidbody2D>().velocity.x, 3);
        Assert.InRange(Player.transform.position.x, 11.5f, 12.5f);
        Engine.SetAxis("Horizontal", -1);
        // Pressing down makes the player crawl, and the left input turns them to face left.
        Axis("Vertical", -1);
        Assert.True(Player.GetComponent<CharacterController2D>().crawling);
        Assert.Equal(-1, Player.transform.localScale.x);
        AssertNoErrors();
    }

    [Fact]
    public void Sound()
    {
        NewGame();
        AudioSource[] sound = SoundManager.sound.GetComponents<AudioSource>();
        foreach (var (x, id) in new[] { (0f, 0), (At.SoundArea, 1), (At.Gravel, 2) })
        {
            // Plain ground, the sound area and gravel give footstep sounds 0, 1 and 2.
            Scenes.WalkTo(x);
            Scenes.WalkTo(x + 1); // a short walk: one step, at x
            Assert.Equal(Player.footstepSounds[id], Src(1).clip);
        }
        // Inside the sound area, the ambience clip and the mixer snapshot switch to the area's.
        Assert.Equal("Ambience Inside", sound[0].clip.name);
        Assert.Same(L.soundArea.snapshot, UnityEngine.Audio.AudioMixerSnapshot.current);
        Assert.True(sound[1].isPlaying);
        // After the track list is replaced by one clip, the music moves to it within 1550 frames.
        MusicManager.music.tracks = new() { new AudioClip("Next", 1) };
        Engine.Frames(1550);
        Assert.Equal("Next", sound[1].clip.name);
        AssertNoErrors();
    }

    [Fact]
    public void DebugCommands()
    {
        NewGame();
        // Debug keys do nothing until debugCommands is on.
        Press("b");
        Assert.False(Data.hasBat);
        Game.settings.debugCommands = true;
        // g with a number sets that gun and equips it; g with shift gives each gun three clips of
        // ammo.
        Press("g", "3");
        Assert.Equal(3, Data.gun);
        Assert.Equal(1, Player.equipped);
        Press("g", "left shift");
        Assert.Equal(Game.guns.Select(g => g.ammoPerClip * 3), Data.ammo);
        // c, m, b and k equip or give the candle, medkit, bat and key, and k with shift gives a
        // special key.
        Press("c");
        Assert.Equal(0, Player.equipped);
        Press("m");
        Assert.Equal(2, Player.equipped);
        Press("b");
        Press("k");
        Press("k", "left shift");
        Assert.True(Data.hasBat && Data.hasCandle && Data.hasMedkit);
        Assert.Equal((1, 1), (Data.keys, Data.specialKeys));
        AssertNoErrors();
    }

    [Fact]
    public void DisplayHelpers()
    {
        NewGame();
        Transform cam = L.camera.transform, near = L.parallax.layers[0], far = L.parallax.layers[1];
        SpriteRenderer bottle = L.throwable.GetComponent<SpriteRenderer>();
        Engine.mouse = new Vector3(1920, 1080);
        // With the mouse at the corner, one shot shakes the screen and pulls the camera off the
        // player toward the mouse.
        Arm(0, 8);
        Press("Fire1");
        Engine.Frames(10);
        Assert.InRange(Game.screenShake, 0.4f, 0.55f); // a shot gives 0.7, less 1 a second
        Assert.NotEqual(Player.transform.position.x, cam.position.x);
        // The mouse marker sits 5 × 480/270 ≈ 8.89 units right of the camera.
        Assert.Equal(cam.position.x + 5 * 480f / 270, L.mouse.transform.position.x, 3);
        Engine.Frames(50);
        Assert.Equal(Player.transform.position.x, cam.position.x); // settled
        // The bottle's sprite is off at the start and on once the player has walked to the note.
        Assert.False(bottle.enabled);
        Scenes.WalkTo(At.Note);
        Assert.True(bottle.enabled);
        // The parallax layers have moved right, the far one more than the near one.
        Assert.True(far.position.x > near.position.x && near.position.x > 0);
        Game.StartCoroutine(Game.GoToScene("LEVEL ENDLESS"));
        Engine.Frames(5);
        Assert.True(!L.throwable);
        AssertNoErrors();
    }
}
