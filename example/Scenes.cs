// The game's scenes, built in code from the game's own classes with blank placeholder art (no art files): the
// stand-in for Unity's scene files. Public, so that the tests build and play the same game as the start does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// Scenes has two jobs. It builds each scene through builders handed to Engine in Register, and it
/// drives play by setting input and stepping Engine frames in Begin, Play, Click and WalkTo. The
/// Menu and Level holders keep references to the last build's objects so that callers can reach
/// them.
/// </summary>
public static class Scenes
{
    // Where things stand in the level, along x (y = 0 is the ground's top; the player walks right from x = 0).
    public static class At
    {
        /// <summary>
        /// These are world x values, which WalkTo takes directly: WalkTo(At.Key) holds Horizontal
        /// until the player is within 0.25 of x = 5. The ground, 150 wide and centred at x = 60,
        /// spans x = -15 to 135, so every spot from Trap (-8) to Exit (120) lies on it.
        /// </summary>
        public const float Player = 0, Key = 5, SpecialKey = 10, Pistol = 15, Ammo = 20, Candle = 25, Medkit = 30,
            Bat = 35, Note = 40, Throwable = 45, HeavyThrowable = 47, Door = 50, LockedDoor = 55, SpecialDoor = 60,
            Lever = 65, BlastDoor = 70, Npc = 75, Voice = 80, Destroyable = 85, Movable = 88, Enemy = 95, Boss = 100,
            BossDoor = 105, SoundArea = 110, Gravel = 115, Exit = 120,
            Bandage = -2, Wound = -4, Trap = -8; // to the left: a bandage, then enemy bullets lying in wait: a wound, death
    }

    // The objects of the "MainMenu" scene. gameManager and sound are the kept ones (a later build's copies destroy
    // themselves in Awake); camera and mainMenu are those of the last build.
    public static class Menu
    {
        /// <summary>
        /// Set in BuildMainMenu only while GameManager.control is null at build time, so a later
        /// menu build leaves it on the earlier manager.
        /// </summary>
        public static GameManager gameManager;
        /// <summary>
        /// Set only while SoundManager.sound is null at build time, in the same way as gameManager.
        /// </summary>
        public static GameObject sound;
        /// <summary>
        /// Replaced on every MainMenu build by a fresh MakeCamera result.
        /// </summary>
        public static Camera camera;
        public static Menus.MainMenuManager mainMenu;
    }

    // The objects of the last level build ("LEVEL TUTORIAL" or "LEVEL ENDLESS"). A load replaces the scene's items,
    // enemies, bosses, destroyables and throwables by copies of their prefabs: find those under environmentLoader.
    public static class Level
    {
        /// <summary>
        /// The level's own MakeCamera result, which BuildLevel gives a Noise component.
        /// </summary>
        public static Camera camera;
        /// <summary>
        /// Both are Solid boxes; the gravel patch also carries the FootstepSoundOverride.
        /// </summary>
        public static GameObject ground, gravel;
        public static Player2D player;
        public static GameGuiManager gui;
        public static Menus.PauseMenuManager pauseMenu;
        public static Menus.MenuManager menuManager;
        /// <summary>
        /// Sits on the "Objects" root, whose children were reparented under it in a fixed order.
        /// </summary>
        public static ObjectLoader objectLoader;
        public static EnvironmentLoader environmentLoader;
        /// <summary>
        /// The scene's own barrel, built with instantiated false, unlike the prefab copy in
        /// GameManager.objectPrefabs.
        /// </summary>
        public static ObjectPos movable;
        public static Door door, lockedDoor, specialDoor, bossDoor;
        public static BlastDoor blastDoor;
        public static Interactable lever;
        /// <summary>
        /// The voice's next points at npc, so the voice's dialog hands on to the NPC.
        /// </summary>
        public static DialogGenerator npc, voice;
        /// <summary>
        /// These hold item ids 0, 1, 6, 2, 5, 7 and 8; the bandage (id 3) at At.Bandage is built
        /// but not kept here.
        /// </summary>
        public static Item key, specialKey, pistol, ammo, candle, medkit, bat;
        public static Enemy enemy;
        public static Boss boss;
        public static Destroyable destroyable;
        public static Throwable throwable;
        public static Note note;
        public static SoundArea soundArea;
        public static FootstepSoundOverride footstepOverride;
        public static Parallaxing parallax;
        public static MousePos mouse;
        public static NextLevel nextLevel;
        /// <summary>
        /// Only the 1000-damage bullet at At.Trap is kept; the 40-damage one at At.Wound is not.
        /// </summary>
        public static EnemyBullet trap;
    }

    // The player's layer (left out of its layerMask), and the loose props' (the barrel, the bottle), the only layer
    // that a destroyable's explosion pushes: the stand-in has no gravity nor friction, so a push lasts.
    public const int PlayerLayer = 8, PropsLayer = 9;

    /// <summary>
    /// The index is the item id: MakeItem takes both the object name and itemName from it, and
    /// itemPrefabs is built in this order, so itemPrefabs[6] is the "Pistol" prefab. All 20 entries
    /// get a prefab.
    /// </summary>
    public static readonly string[] ItemNames =
    {
        "Key", "Special Key", "Ammo", "Bandage", "Bandages", "Candle", "Pistol", "Medkit", "Bat", "Rifle",
        "Burst Rifle", "Shotgun", "Revolver", "Rifle Ammo", "Ammo Crate", "SMG", "Sniper", "Ammo For All", "Minigun", "Laser Gun"
    };

    /// <summary>
    /// Must run before Engine.LoadScene("MainMenu"), as Begin and Program do. Both levels share
    /// BuildLevel, so the endless level starts as a copy of the tutorial's layout.
    /// </summary>
    public static void Register()
    {
        Engine.AddScene("MainMenu", BuildMainMenu);
        Engine.AddScene("LEVEL TUTORIAL", BuildLevel);
        Engine.AddScene("LEVEL ENDLESS", BuildLevel);
    }

    // ---------------------------------------------------------------- playing (the start's input, for tests too)

    // A fresh engine with the game's scenes, started at the main menu, saving into saveFolder.
    public static void Begin(string saveFolder)
    {
        // The save path is set and the scenes are registered after the reset and before the load,
        // which needs "MainMenu" registered.
        Engine.Reset();
        Application.persistentDataPath = saveFolder;
        Register();
        Engine.LoadScene("MainMenu");
    }

    // Plays one input line: "wait N", "click NAME", or comma-separated items (a button or key held, "Name=value" for
    // an axis, "mouse=X Y" for the pointer) held for one frame. Returns false when the line could not be read.
    public static bool Play(string line)
    {
        line = line.Trim();
        // Every line starts with no input, so nothing held on one line carries into the next, and
        // a "wait" steps frames with nothing held.
        Engine.ClearInput();
        // "wait 3" steps three frames and stops early once Engine.quit is set. A zero or negative
        // count steps none but still returns true; a count that is not an integer returns false
        // with no frame.
        if (line.StartsWith("wait ", StringComparison.Ordinal))
        {
            if (!int.TryParse(line.Substring(5).Trim(), out int n)) return false;
            for (int i = 0; i < n && !Engine.quit; i++) Engine.Frame();
            return true;
        }
        // The click happens before the frame, so its effect shows up during that frame. One frame
        // runs whether or not a button was found, unless the game has quit.
        if (line.StartsWith("click ", StringComparison.Ordinal))
        {
            bool found = Click(line.Substring(6).Trim());
            if (!Engine.quit) Engine.Frame();
            return found;
        }
        var held = new List<string>();
        bool ok = true;
        foreach (string raw in line.Split(','))
        {
            string item = raw.Trim();
            int eq = item.IndexOf('=');
            // Empty items are skipped, so "Jump,,Fire" or a trailing comma is fine, and a blank
            // line holds nothing for one frame and returns true.
            if (item.Length == 0) continue;
            // This is checked before the '=' branch because "mouse=" also contains '='.
            // "mouse=12.5 -3" sets the pointer to (12.5, -3, 0); anything other than exactly two
            // numbers fails the line.
            if (item.StartsWith("mouse=", StringComparison.Ordinal))
            {
                string[] xy = item.Substring(6).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x) &&
                    float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
                    Engine.mouse = new Vector3(x, y, 0);
                else ok = false;
            }
            else if (eq > 0)
            {
                // "Horizontal=-1" sets the axis Horizontal to -1. The invariant culture means the
                // decimal mark is always '.'. An item that starts with '=' (eq == 0) is not an
                // axis: it is held as a button name.
                if (float.TryParse(item.Substring(eq + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
                    Engine.SetAxis(item.Substring(0, eq).Trim(), v);
                else ok = false;
            }
            else held.Add(item);
        }
        // A bad item only makes the result false: the good items are still applied and the frame
        // still runs.
        Engine.Hold(held.ToArray());
        Engine.Frame();
        return ok;
    }

    // Clicks the shown (active) button of that name, as a pointer click would. False when there is none.
    public static bool Click(string name)
    {
        // The match needs the exact name, an enabled component and an object active in the
        // hierarchy, so buttons under the hidden pause menu cannot be clicked until it is shown.
        // If two shown buttons share a name, whichever the search lists first is clicked.
        Button button = UnityEngine.Object.FindObjectsOfType<Button>()
            .FirstOrDefault(b => b.name == name && b.enabled && b.gameObject.activeInHierarchy);
        if (button == null) return false;
        button.onClick.Invoke();
        return true;
    }

    // Holds Horizontal towards x until the player gets there (or maxFrames pass), then lets go for a frame.
    public static void WalkTo(float x, int maxFrames = 3000)
    {
        // The player is read once and checked for null each step. The method does not report
        // whether x was reached or the frame limit was hit.
        Player2D p = Level.player;
        for (int i = 0; i < maxFrames && p != null && !Engine.quit; i++)
        {
            // With the player at 0 and x = 5, d = 5, so Horizontal is held at +1. The loop ends
            // once |d| < 0.25.
            float d = x - p.transform.position.x;
            if (Mathf.Abs(d) < 0.25f) break;
            // Clearing each step leaves Horizontal as the only input held.
            Engine.ClearInput();
            Engine.SetAxis("Horizontal", Mathf.Sign(d));
            Engine.Frame();
        }
        Engine.ClearInput();
        if (!Engine.quit) Engine.Frame();
    }

    // ---------------------------------------------------------------- MainMenu

    static void BuildMainMenu()
    {
        // The game manager, kept across scenes, with its prefabs (made here, parented nowhere: they survive loads)
        GameObject gmObject = Obj("GameManager");
        // A new manager is built on every menu visit; see Menu.gameManager for which one is kept.
        GameManager gm = gmObject.AddComponent<GameManager>();
        gm.guns = Guns();
        gm.difficulties = Difficulties();
        // Index 1 is "Normal".
        gm.difficulty = gm.difficulties[1];
        PostProcessVolume volume = Obj("Post Processing", 0, 0, gmObject.transform).AddComponent<PostProcessVolume>();
        volume.profile = new PostProcessProfile();
        volume.profile.AddSettings<Vignette>();
        volume.profile.AddSettings<Bloom>();
        volume.profile.AddSettings<ColorGrading>();
        gm.postProcessing = volume;
        // One prefab per ItemNames entry, each built unparented at x 0, so the array index equals
        // Item.id.
        gm.itemPrefabs = Enumerable.Range(0, ItemNames.Length).Select(id => Engine.Prefab(MakeItem(id, 0, null))).ToArray();
        gm.enemyPrefabs = new[] { Engine.Prefab(MakeEnemy(0, null)) };
        gm.bossPrefabs = new[] { Engine.Prefab(MakeBoss(0, null)) };
        gm.destroyablePrefabs = new[] { Engine.Prefab(MakeDestroyable(0, null)) };
        // Index 0 is the bottle and index 1 the rock, matching Throwable.id.
        gm.throwablePrefabs = new[] { Engine.Prefab(MakeThrowable(0, 0, null)), Engine.Prefab(MakeThrowable(1, 0, null)) };
        // instantiated true marks these as prefab copies; the scene's own barrel and NPC are built
        // with false.
        gm.objectPrefabs = new[] { Engine.Prefab(MakeMovable(0, null, true)) };
        gm.dialogPrefabs = new[] { Engine.Prefab(MakeNpc(0, null, true)) };
        // These are ids 2, 3 and 14: "Ammo", "Bandage" and "Ammo Crate".
        gm.endlessModeItemPrefabs = new[] { gm.itemPrefabs[2], gm.itemPrefabs[3], gm.itemPrefabs[14] };
        if (GameManager.control == null) Menu.gameManager = gm;

        // The sound object: ambient source first, music second
        GameObject sound = Obj("Sound");
        sound.AddComponent<AudioSource>();
        sound.AddComponent<AudioSource>();
        SoundManager soundManager = sound.AddComponent<SoundManager>();
        soundManager.mixer = new AudioMixer();
        // The index matters: the level's SoundArea sets clipIndex = 1, which is "Ambience Inside".
        soundManager.clips = new[] { new AudioClip("Ambience Outside", 10f), new AudioClip("Ambience Inside", 10f) };
        MusicManager music = sound.AddComponent<MusicManager>();
        music.tracks = new List<AudioClip> { new AudioClip("Track 1", 30f), new AudioClip("Track 2", 20f) };
        if (SoundManager.sound == null) Menu.sound = sound;

        Menu.camera = MakeCamera();

        // The loading screen, shown while a game starts
        GameGuiManager loadingScreen = Obj("GUI").AddComponent<GameGuiManager>();
        loadingScreen.loading = Obj("Loading", 0, 0, loadingScreen.transform);
        loadingScreen.progressText = Text("Progress", loadingScreen.loading.transform);
        // Hidden from the start.
        loadingScreen.loading.SetActive(false);

        // The main menu, its buttons calling the kept game manager
        GameObject menu = Obj("Main Menu");
        Animator menuAnim = menu.AddComponent<Animator>();
        Menu.mainMenu = menu.AddComponent<Menus.MainMenuManager>();
        Menu.mainMenu.mainMenuAnim = menuAnim;
        // Each lambda reads GameManager.control when it is clicked, not the gm built above, so it
        // reaches whichever manager is current at that moment.
        MakeButton("New", menu.transform, () => GameManager.control.New());
        MakeButton("Load", menu.transform, () => GameManager.control.Load(false));
        MakeButton("Load JSON", menu.transform, () => GameManager.control.Load(true));
        MakeButton("Quit", menu.transform, () => GameManager.control.Quit());
    }

    /// <summary>
    /// Builds nine guns whose order is the index given in the trailing comments. All of them share
    /// one bullet prefab, one muzzle-flash prefab and one set of sounds.
    /// </summary>
    static Gun[] Guns()
    {
        GameObject bullet = Obj("Bullet");
        Art(bullet);
        // No gravity, so a fired bullet keeps its line; its 0.2 box is a trigger.
        bullet.AddComponent<Rigidbody2D>().gravityScale = 0;
        Box(bullet, 0.2f, 0.2f, true);
        GameObject flash = Obj("Muzzle Flash");
        Art(flash);
        GameObject casing = Obj("Bullet Casing");
        Art(casing);
        casing.AddComponent<Rigidbody2D>();
        GameObject clip = Obj("Clip");
        Art(clip);
        clip.AddComponent<Rigidbody2D>();
        foreach (GameObject p in new[] { bullet, flash, casing, clip }) Engine.Prefab(p);

        AudioClip shot = new AudioClip("Shot", 0.3f), empty = new AudioClip("Empty", 0.1f), reload = new AudioClip("Reload", 0.5f),
            startReload = new AudioClip("Start Reload", 0.3f), endReload = new AudioClip("End Reload", 0.3f);
        // The defaults are bulletVelocity 2000, spread 1 and spreadPerShot 5. Each call makes a
        // separate Gun, so later edits such as shotgun.spread touch only that gun.
        Gun G(Gun.GunType type, int ammoPerClip, float fireRate, float reloadTime) => new Gun
        {
            type = type, ammoPerClip = ammoPerClip, fireRate = fireRate, reloadTime = reloadTime, bulletVelocity = 2000,
            spread = 1, spreadPerShot = 5, bulletPrefab = bullet, muzzleFlashPrefab = flash, shotSound = shot,
            noAmmoSound = empty, reloadSound = reload, startReloadSound = startReload, endReloadSound = endReload
        };

        // The arguments are type, ammoPerClip, fireRate and reloadTime: eight rounds a clip,
        // fireRate 5, reloadTime 1.
        Gun pistol = G(Gun.GunType.Manual, 8, 5, 1);            // 0: manual, drops its clip and casings, laser sight
        pistol.clipPrefab = clip;
        pistol.bulletCasingPrefab = casing;
        pistol.laserSight = true;
        Gun rifle = G(Gun.GunType.Automatic, 30, 10, 1.5f);     // 1: automatic
        rifle.bulletCasingPrefab = casing;
        Gun burst = G(Gun.GunType.Manual, 24, 12, 1.5f);        // 2: bursts of three
        burst.burstAmount = 3;
        Gun shotgun = G(Gun.GunType.Manual, 6, 1.5f, 0.4f);     // 3: six pellets, loaded bullet by bullet
        shotgun.reloadPerBullet = true;
        shotgun.bulletAmount = 6;
        shotgun.spread = 10;
        shotgun.spreadPerShot = 20;
        // Built early only to set its laser sight; it takes index 6 in the returned array.
        Gun sniper = G(Gun.GunType.Manual, 5, 1, 2.5f);         // 6
        sniper.laserSight = true;
        return new[]
        {
            pistol, rifle, burst, shotgun,
            G(Gun.GunType.Manual, 6, 3, 2),        // 4: revolver
            G(Gun.GunType.Automatic, 40, 15, 1.5f), // 5: SMG
            sniper,
            G(Gun.GunType.Automatic, 100, 20, 4),  // 7: minigun
            G(Gun.GunType.Automatic, 100, 8, 3),   // 8: laser gun
        };
    }

    /// <summary>
    /// Index 1, Normal, only sets healthPerHeal and the cap, leaving every multiplier at
    /// Difficulty's own defaults. Easy is the one entry without useHealthCap.
    /// </summary>
    static Difficulty[] Difficulties() => new[]
    {
        new Difficulty { name = "Easy", enemyDamageMultiplier = 0.5f, enemyHealthMultiplier = 0.75f, enemySpeedMultiplier = 0.8f,
            playerSpeedMultiplier = 1.2f, healthPerHeal = 100 },
        new Difficulty { name = "Normal", healthPerHeal = 50, useHealthCap = true },
        new Difficulty { name = "Hard", enemyDamageMultiplier = 1.5f, enemyHealthMultiplier = 1.5f, enemySpeedMultiplier = 1.25f,
            playerSpeedMultiplier = 0.9f, healthPerHeal = 25, useHealthCap = true, discardBullets = true, aimingSlowsPlayer = true },
    };

    // ---------------------------------------------------------------- the level

    static void BuildLevel()
    {
        Level.camera = MakeCamera();
        // The ground is centred at (60, -0.6) and is 150 by 1, so it spans x -15 to 135.
        Level.ground = Solid("Ground", 60, -0.6f, 150, 1);

        // The player
        GameObject p = Obj("Player", At.Player, 0);
        p.tag = "Player";
        // The player's layer is left out of layerMask below, so the player's own box does not
        // count in its checks.
        p.layer = PlayerLayer;
        Art(p);
        p.AddComponent<Animator>();
        p.AddComponent<Rigidbody2D>();
        // A 1 by 2 solid box offset up by 1, spanning y 0 to 2 from the player's position.
        Box(p, 1, 2, false, 1);
        for (int i = 0; i < 3; i++) p.AddComponent<AudioSource>(); // 0 items and guns' clicks, 1 footsteps, 2 shots
        p.AddComponent<CharacterController2D>();
        p.AddComponent<FootstepEvents>();
        Player2D player = p.AddComponent<Player2D>();
        // The arms sit at y 1.2. The items are listed as candle 0, gun 1, medkit 2, the same order
        // as gui.itemIcons.
        Transform arms = Obj("Arms", 0, 1.2f, p.transform).transform;
        GameObject candle = Obj("Candle", 0.4f, 0, arms), gun = Obj("Gun", 0.5f, 0, arms), medkit = Obj("Medkit", 0.4f, 0, arms);
        foreach (GameObject item in new[] { candle, gun, medkit })
        {
            Art(item);
            item.SetActive(false);
        }
        player.arms = arms;
        player.items = new[] { candle.transform, gun.transform, medkit.transform };
        player.shot = Obj("Shot", 0.5f, 0.1f, gun.transform).transform;
        player.laserPrefab = Engine.Prefab(Line("Laser"));
        player.shotLaserPrefab = Engine.Prefab(Line("Shot Laser"));
        player.hitPrefab = Engine.Prefab(Art(Obj("Hit")).gameObject);
        player.enemyHitPrefab = Engine.Prefab(Art(Obj("Enemy Hit")).gameObject);
        player.textPrefab = Bubble();
        // All bits except bit 8 (value 256).
        player.layerMask = ~(1 << PlayerLayer);
        player.itemSounds = Clips("Item", 3);
        player.noteSounds = Clips("Note", 3);
        player.dialogSounds = Clips("Dialog", 3);
        player.footstepSounds = Clips("Footstep", 3);
        player.hitSound = new AudioClip("Hit", 0.2f);
        Level.player = player;

        // The GUI: virtual cameras, note, answers, item icons, loading, fade; pause menu and menu manager
        GameObject guiObject = Obj("GUI");
        GameGuiManager gui = guiObject.AddComponent<GameGuiManager>();
        // CM Player outranks the other two with priority 10. CM Aim follows the player too, and CM
        // Dialog follows nothing.
        gui.cameras = new[]
        {
            Vcam("CM Player", p.transform, 10, guiObject.transform),
            Vcam("CM Aim", p.transform, 0, guiObject.transform),
            Vcam("CM Dialog", null, 0, guiObject.transform),
        };
        gui.note = Obj("Note", 0, 0, guiObject.transform);
        gui.noteTitle = Text("Title", gui.note.transform);
        gui.noteBody = Text("Body", gui.note.transform);
        gui.note.SetActive(false);
        gui.answers = Obj("Answers", 0, 0, guiObject.transform);
        gui.answersText = Text("Text", gui.answers.transform);
        gui.answers.SetActive(false);
        // The order matches player.items, so icon i stands beside item i. Each icon starts hidden.
        gui.itemIcons = new[] { "Candle Icon", "Gun Icon", "Medkit Icon" }.Select(n =>
        {
            GameObject icon = Obj(n, 0, 0, guiObject.transform);
            Art(icon);
            icon.SetActive(false);
            return icon;
        }).ToArray();
        gui.loading = Obj("Loading", 0, 0, guiObject.transform);
        gui.progressText = Text("Progress", gui.loading.transform);
        gui.loading.SetActive(false);
        gui.fadeImage = Art(Obj("Fade", 0, 0, guiObject.transform));
        // Starts fully transparent.
        gui.fadeImage.color = Color.clear;
        Menus.PauseMenuManager pause = guiObject.AddComponent<Menus.PauseMenuManager>();
        GameObject pauseMenu = Obj("Pause Menu", 0, 0, guiObject.transform);
        MakeButton("Resume", pauseMenu.transform, () => pause.UnPause());
        MakeButton("Save", pauseMenu.transform, () => pause.Save(false));
        MakeButton("Save JSON", pauseMenu.transform, () => pause.Save(true));
        MakeButton("Reload", pauseMenu.transform, () => pause.Reload());
        MakeButton("Main Menu", pauseMenu.transform, () => pause.MainMenu());
        MakeButton("Go To Endless", pauseMenu.transform, () => pause.GoToScene("LEVEL ENDLESS"));
        // Hidden until paused, which also keeps its buttons out of Click's reach.
        pauseMenu.SetActive(false);
        pause.PauseMenu = pauseMenu;
        Menus.MenuManager menus = guiObject.AddComponent<Menus.MenuManager>();
        menus.menus = new[] { pauseMenu };
        Level.gui = gui;
        Level.pauseMenu = pause;
        Level.menuManager = menus;

        // ObjectLoader's children, restored by their sibling index (the voice last: it removes itself). They are made
        // first and the loader after them, so that their Start runs before the loader's (DialogGenerator.Start sets its
        // dialog back to the first one, which would undo what the loader restores).
        Transform o = null;
        Level.movable = MakeMovable(At.Movable, o, false).GetComponent<ObjectPos>();
        Level.door = MakeDoor("Door", At.Door, o);
        Level.lockedDoor = MakeDoor("Locked Door", At.LockedDoor, o);
        Level.lockedDoor.locked = true;
        Level.specialDoor = MakeDoor("Special Door", At.SpecialDoor, o);
        Level.specialDoor.locked = true;
        Level.specialDoor.special = true;
        GameObject blast = Obj("Blast Door", At.BlastDoor, 0, o);
        SpriteRenderer blastArt = Art(blast);
        BlastDoor blastDoor = blast.AddComponent<BlastDoor>();
        blastDoor.retractedLength = 4;   // shut: the full height (ObjectLoader sizes an open one to extendedLength)
        blastDoor.extendedLength = 0.5f;
        // The art is drawn at the shut height of 4.
        blastArt.size = new Vector2(1, blastDoor.retractedLength);
        // A 1 by 4 solid box offset up by 2, spanning y 0 to 4; it is kept as the door's disable
        // collider.
        blastDoor.disable = Box(blast, 1, 4, false, 2);
        Level.blastDoor = blastDoor;
        Level.npc = MakeNpc(At.Npc, o, false).GetComponent<DialogGenerator>();
        Level.bossDoor = MakeDoor("Boss Door", At.BossDoor, o);
        Level.bossDoor.requireDeadBoss = true;
        GameObject voice = Obj("Voice", At.Voice, 0, o);
        DialogGenerator voiceDialog = voice.AddComponent<DialogGenerator>();
        voiceDialog.speechBubblePrefab = Bubble();
        voiceDialog.useTrigger = true;
        voiceDialog.destroyOnEndDialog = true;
        // A single line with the placeholder answer.
        voiceDialog.dialog = Branch(null, 0, "Is someone there?");
        voiceDialog.dialog.usePlayerInput = false; // hands on to the NPC
        voiceDialog.next = Level.npc;
        // A 2 by 2 trigger, matching useTrigger.
        Box(voice, 2, 2, true, 1);
        Level.voice = voiceDialog;
        GameObject objects = Obj("Objects");
        Level.objectLoader = objects.AddComponent<ObjectLoader>();
        // The array order becomes the sibling order the loader restores by. With the stays flag,
        // world positions are kept; they equal the local ones here because each object was built
        // at the root.
        foreach (Component c in new Component[] { Level.movable, Level.door, Level.lockedDoor, Level.specialDoor, blastDoor,
                     Level.npc, Level.bossDoor, voiceDialog })
            c.transform.SetParent(objects.transform, true);

        // The lever of the blast door
        GameObject leverObject = Obj("Lever", At.Lever, 0);
        Art(leverObject);
        Interactable lever = leverObject.AddComponent<Interactable>();
        lever.sprites = Sprites();
        // Sound index 1, where the NPC's Interactable uses 0.
        lever.sound = 1;
        // Every interaction toggles the blast door.
        lever.onInteract.AddListener(blastDoor.Toggle);
        Box(leverObject, 1, 2, true, 1);
        Level.lever = lever;

        // EnvironmentLoader's children, remade from their prefabs when a save loads
        GameObject env = Obj("Environment");
        Level.environmentLoader = env.AddComponent<EnvironmentLoader>();
        Transform e = env.transform;
        Level.key = MakeItem(0, At.Key, e).GetComponent<Item>();
        Level.specialKey = MakeItem(1, At.SpecialKey, e).GetComponent<Item>();
        Level.pistol = MakeItem(6, At.Pistol, e).GetComponent<Item>();
        Level.ammo = MakeItem(2, At.Ammo, e).GetComponent<Item>();
        Level.candle = MakeItem(5, At.Candle, e).GetComponent<Item>();
        Level.medkit = MakeItem(7, At.Medkit, e).GetComponent<Item>();
        // The bandage is placed to the left of the start at x -2 and is not kept in Level.
        MakeItem(3, At.Bandage, e);
        Level.bat = MakeItem(8, At.Bat, e).GetComponent<Item>();
        Level.enemy = MakeEnemy(At.Enemy, e).GetComponent<Enemy>();
        Level.boss = MakeBoss(At.Boss, e).GetComponent<Boss>();
        Level.destroyable = MakeDestroyable(At.Destroyable, e).GetComponent<Destroyable>();
        Level.throwable = MakeThrowable(0, At.Throwable, e).GetComponent<Throwable>();
        MakeThrowable(1, At.HeavyThrowable, e);
        // At y 0.5, like the items.
        GameObject noteObject = Obj("Note", At.Note, 0.5f, e);
        Art(noteObject);
        Note note = noteObject.AddComponent<Note>();
        note.title = "A Note";
        note.body = "The key opens the locked door.\nThe special key opens the special one.";
        note.sprites = Sprites();
        Box(noteObject, 1, 1, true);
        Level.note = note;

        // Sound: an area with its own ambience, a patch of ground with its own footsteps
        GameObject area = Obj("Sound Area", At.SoundArea, 0);
        Level.soundArea = area.AddComponent<SoundArea>();
        Level.soundArea.clipIndex = 1;
        Level.soundArea.snapshot = new AudioMixerSnapshot();
        // A 2 by 4 trigger spanning y 0 to 4.
        Box(area, 2, 4, true, 2);
        // Centred at y -0.3 with height 0.5, so it spans y -0.55 to -0.05 and x 113.5 to 116.5.
        Level.gravel = Solid("Gravel", At.Gravel, -0.3f, 3, 0.5f);
        Level.footstepOverride = Level.gravel.AddComponent<FootstepSoundOverride>();
        Level.footstepOverride.id = 2;

        // Display helpers
        Level.camera.gameObject.AddComponent<Noise>(); // the camera follow places it each frame, Noise adds the shake
        GameObject background = Obj("Background");
        Level.parallax = background.AddComponent<Parallaxing>();
        GameObject near = Obj("Near Layer", 0, 0, background.transform), far = Obj("Far Layer", 0, 0, background.transform);
        near.transform.localPosition = new Vector3(0, 0, 1);
        // The near layer is at z 1 and the far layer at z 2.
        far.transform.localPosition = new Vector3(0, 0, 2);
        Art(near);
        Art(far);
        Level.parallax.layers = new[] { near.transform, far.transform };
        GameObject cursor = Obj("Cursor");
        Art(cursor);
        Level.mouse = cursor.AddComponent<MousePos>();
        // 480 / 1920 = 0.25, the width of MakeCamera's 480-pixel render texture over a 1920-pixel
        // screen.
        Level.mouse.multiplier = 480f / 1920f; // screen pixels to the render texture's

        // The way out: to the endless level, as a win
        GameObject exit = Obj("Exit", At.Exit, 0);
        Level.nextLevel = exit.AddComponent<NextLevel>();
        // The exit leads to the endless scene, which is built by the same BuildLevel.
        Level.nextLevel.level = "LEVEL ENDLESS";
        Level.nextLevel.fadeTime = 0.2f;
        Level.nextLevel.fadeSmoothing = 0.02f;
        Level.nextLevel.fade = Color.black;
        Box(exit, 2, 4, true, 2);

        // Behind the player, enemy bullets lying still: walking left into them is a wound, then death
        EnemyBullet(new Vector3(At.Wound, 1), 0, 0, 40);
        Level.trap = EnemyBullet(new Vector3(At.Trap, 1), 0, 0, 1000);
    }

    // An enemy bullet at position flying at degrees with speed (no enemy of the game fires one: for traps and tests).
    public static EnemyBullet EnemyBullet(Vector3 position, float degrees, float speed, int damage = 10)
    {
        GameObject go = Obj("Enemy Bullet", position.x, position.y);
        // The angle is taken about z, so 0 degrees points along +x.
        go.transform.rotation = Quaternion.Euler(0, 0, degrees);
        Art(go);
        Rigidbody2D rb = go.AddComponent<Rigidbody2D>();
        // No gravity, so a bullet with speed 0 hangs in place.
        rb.gravityScale = 0;
        Box(go, 0.3f, 0.3f, true);
        EnemyBullet bullet = go.AddComponent<EnemyBullet>();
        // The body is handed over directly rather than looked up.
        bullet.rb = rb;
        bullet.speed = speed;
        bullet.damage = damage;
        return bullet;
    }

    // ---------------------------------------------------------------- shapes (a prefab and a scene copy alike)

    static GameObject MakeItem(int id, float x, Transform parent)
    {
        // Items sit at y 0.5 with a 1 by 1 trigger.
        GameObject go = Obj(ItemNames[id], x, 0.5f, parent);
        Art(go);
        Item item = go.AddComponent<Item>();
        item.id = id;
        item.itemName = ItemNames[id];
        item.sprites = Sprites();
        // id % 3 keeps the value within 0 to 2: Key (0) gives 0, Pistol (6) gives 0, Bat (8) gives
        // 2.
        item.sound = id % 3;
        // Only id 2 ("Ammo") has this false.
        item.destroyOnPickup = id != 2; // the ammo stays, disabled
        Box(go, 1, 1, true);
        return go;
    }

    static GameObject MakeEnemy(float x, Transform parent)
    {
        GameObject go = Obj("Enemy", x, 0, parent);
        Art(go);
        go.AddComponent<Animator>();
        go.AddComponent<Rigidbody2D>().mass = 5; // the stand-in has no gravity nor friction: a push lasts
        Box(go, 1, 2, false, 1);
        Enemy enemy = go.AddComponent<Enemy>();
        enemy.id = 0;
        enemy.health = 20;
        // The head spans y 2.0 to 2.4, just above the body box (y 0 to 2). Its tag, not its layer,
        // marks it.
        GameObject head = Obj("Head", 0, 2.2f, go.transform);
        head.tag = "Head";
        Box(head, 0.6f, 0.4f, false);
        return go;
    }

    /// <summary>
    /// A larger body than the enemy: mass 50, a box spanning y 0 to 3 and health 50, with no "Head"
    /// child.
    /// </summary>
    static GameObject MakeBoss(float x, Transform parent)
    {
        GameObject go = Obj("Boss", x, 0, parent);
        Art(go);
        go.AddComponent<Animator>();
        go.AddComponent<Rigidbody2D>().mass = 50;
        Box(go, 2, 3, false, 1.5f);
        Boss boss = go.AddComponent<Boss>();
        boss.id = 0;
        boss.health = 50;
        return go;
    }

    static GameObject MakeDestroyable(float x, Transform parent)
    {
        GameObject go = Obj("Crate", x, 0, parent);
        Art(go);
        // Built first, so it is child 0 of the crate.
        GameObject light = Obj("Light", 0, 1, go.transform); // child 0, switched on by Destroyable.Start
        Art(light);
        light.SetActive(false);
        HealthBar bar = go.AddComponent<HealthBar>();
        GameObject health = Obj("Health");
        Art(health);
        // The health image is made unparented and only used through this prefab.
        bar.healthPrefab = Engine.Prefab(health);
        bar.healthDisplay = 1;
        Destroyable destroyable = go.AddComponent<Destroyable>();
        destroyable.id = 0;
        destroyable.health = 100;
        // Only the props layer (bit 9, value 512), which holds the barrel and the throwables.
        destroyable.layerMask = 1 << PropsLayer;
        GameObject debris = Obj("Debris");
        Art(debris);
        destroyable.instantiatePrefab = Engine.Prefab(debris);
        // Destroying the crate runs its own Explode.
        destroyable.onDestroy.AddListener(destroyable.Explode);
        Box(go, 1, 2, false, 1);
        return go;
    }

    // 0: a light bottle, 1: a heavy rock
    static GameObject MakeThrowable(int id, float x, Transform parent)
    {
        // Any id other than 0 makes an object named "Rock", but only id 1 sets heavy.
        GameObject go = Obj(id == 0 ? "Bottle" : "Rock", x, 0.5f, parent);
        go.layer = PropsLayer;
        Art(go);
        // Same layer as the barrel, so a crate's explosion pushes it, and no gravity.
        go.AddComponent<Rigidbody2D>().gravityScale = 0;
        Throwable throwable = go.AddComponent<Throwable>();
        throwable.id = id;
        throwable.heavy = id == 1;
        throwable.sprites = Sprites();
        Box(go, 1, 1, true);
        go.AddComponent<Optimiser>();
        return go;
    }

    /// <summary>
    /// A 1 by 1 solid box spanning y 0 to 1, on the props layer and with mass 20.
    /// </summary>
    static GameObject MakeMovable(float x, Transform parent, bool instantiated)
    {
        GameObject go = Obj("Barrel", x, 0, parent);
        go.layer = PropsLayer;
        Art(go);
        go.AddComponent<Rigidbody2D>().mass = 20;
        Box(go, 1, 1, false, 0.5f);
        ObjectPos pos = go.AddComponent<ObjectPos>();
        pos.id = 0;
        pos.instantiated = instantiated;
        return go;
    }

    static GameObject MakeNpc(float x, Transform parent, bool instantiated)
    {
        GameObject go = Obj("NPC", x, 0, parent);
        Art(go);
        Interactable talk = go.AddComponent<Interactable>();
        talk.sprites = Sprites();
        talk.sound = 0;
        DialogGenerator dialog = go.AddComponent<DialogGenerator>();
        dialog.id = 0;
        dialog.instantiated = instantiated;
        dialog.speechBubblePrefab = Bubble();
        // The root dialog has two lines. Answering "Yes" carries rep 1 and "No" carries rep -1.
        dialog.dialog = Branch(null, 0, "Hello there.", "Do you like it here?");
        dialog.dialog.branches.Add(Branch("Yes", 1, "Good to hear."));
        dialog.dialog.branches.Add(Branch("No", -1, "Too bad."));
        Box(go, 2, 2, true, 1);
        return go;
    }

    /// <summary>
    /// Each door gets a thin 0.5-wide solid box and a 3-wide trigger, both 3 high and offset 1.5.
    /// </summary>
    static Door MakeDoor(string name, float x, Transform parent)
    {
        GameObject go = Obj(name, x, 0, parent);
        Art(go);
        // The dark panel sits at mid-height, y 1.5.
        GameObject dark = Obj("Dark", 0, 1.5f, go.transform);
        Art(dark);
        Door door = go.AddComponent<Door>(); // adds its AudioSource
        door.dark = dark;
        door.sprites = Sprites();
        door.sounds = Clips("Door", 3).ToList(); // 0 open, 1 locked, 2 blocked
        Box(go, 0.5f, 3, false, 1.5f);
        Box(go, 3, 3, true, 1.5f);
        return door;
    }

    static Camera MakeCamera()
    {
        GameObject go = Obj("Main Camera");
        go.tag = "MainCamera";
        // At z -10 the camera sits in front of the z 0 scene.
        go.transform.position = new Vector3(0, 0, -10);
        Camera camera = go.AddComponent<Camera>();
        camera.orthographicSize = 5;
        // 480 by 270 with a 24-bit depth buffer, the size MousePos's 0.25 multiplier is set for.
        camera.targetTexture = new RenderTexture(480, 270, 24);
        // A child camera with the same orthographic size.
        Obj("Screen Camera", 0, 0, go.transform).AddComponent<Camera>().orthographicSize = 5;
        return camera;
    }

    // A speech bubble: root with SpeechBubble, child 0 with the Animator, its child with the text.
    static GameObject Bubble()
    {
        // Each call makes a separate prefab, so the player, the voice and the NPC each hold their
        // own bubble.
        GameObject go = Obj("Speech Bubble");
        SpeechBubble bubble = go.AddComponent<SpeechBubble>();
        GameObject panel = Obj("Panel", 0, 0, go.transform);
        panel.AddComponent<Animator>();
        Art(panel);
        bubble.text = Text("Text", panel.transform);
        return Engine.Prefab(go);
    }

    /// <summary>
    /// A null answer becomes "Answer"; the lines are copied into a new list.
    /// </summary>
    static DialogBranch Branch(string answer, int rep, params string[] lines) => new DialogBranch
    {
        dialog = lines.ToList(), answer = answer ?? "Answer", rep = rep
    };

    // ---------------------------------------------------------------- small parts

    static GameObject Obj(string name, float x = 0, float y = 0, Transform parent = null)
    {
        var go = new GameObject(name);
        // Since SetParent does not keep the world position, the x and y set next are relative to
        // the parent, or world coordinates when there is none.
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    static SpriteRenderer Art(GameObject go)
    {
        SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
        // Every renderer gets its own blank sprite.
        sr.sprite = new Sprite();
        return sr;
    }

    static BoxCollider2D Box(GameObject go, float w, float h, bool trigger, float offsetY = 0)
    {
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(w, h);
        // The offset moves the box up by offsetY; 1 for a 2-high box puts its bottom at the
        // object's position.
        box.offset = new Vector2(0, offsetY);
        box.isTrigger = trigger;
        return box;
    }

    // A solid, static box whose centre is at (x, y).
    static GameObject Solid(string name, float x, float y, float w, float h)
    {
        GameObject go = Obj(name, x, y);
        // The art is sized to the same w by h as the solid box.
        Art(go).size = new Vector2(w, h);
        Box(go, w, h, false);
        return go;
    }

    /// <summary>
    /// Three blank sprites, so index 2, "used", exists.
    /// </summary>
    static List<Sprite> Sprites() => new List<Sprite> { new Sprite(), new Sprite(), new Sprite() }; // normal, highlighted, used

    /// <summary>
    /// Clips("Door", 3) gives "Door 0", "Door 1" and "Door 2", each 0.5 long.
    /// </summary>
    static AudioClip[] Clips(string name, int n) => Enumerable.Range(0, n).Select(i => new AudioClip(name + " " + i, 0.5f)).ToArray();

    static TextMeshProUGUI Text(string name, Transform parent) => Obj(name, 0, 0, parent).AddComponent<TextMeshProUGUI>();

    static GameObject Line(string name)
    {
        GameObject go = Obj(name);
        go.AddComponent<LineRenderer>();
        return go;
    }

    static CinemachineVirtualCamera Vcam(string name, Transform follow, int priority, Transform parent)
    {
        CinemachineVirtualCamera vcam = Obj(name, 0, 0, parent).AddComponent<CinemachineVirtualCamera>();
        vcam.Follow = follow;
        // The highest priority wins among virtual cameras, so CM Player (10) leads over the others
        // (0).
        vcam.Priority = priority;
        return vcam;
    }

    static Button MakeButton(string name, Transform parent, UnityAction onClick)
    {
        Button button = Obj(name, 0, 0, parent).AddComponent<Button>();
        // The listener is added, not set, so a button can carry more than one.
        button.onClick.AddListener(onClick);
        return button;
    }
}
