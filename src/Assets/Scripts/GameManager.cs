/*
 * Keeps one persistent game controller that owns settings, difficulty, the player's progress and
 * the save system, together with the serializable data classes it writes as JSON. Scene objects
 * sit in its lists. Save asks each live one to append its own record to saveData, then writes
 * saveData with the player data to a file under Application.persistentDataPath. Load reads that
 * file back, sets the loading flag and changes scene through GoToScene, which also applies win and
 * loss counts and dynamic difficulty. A separate temporary file holds only PlayerData for level
 * reloads, and Settings.json holds settings, applied through ChangeSettings at start and after
 * every scene load.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;

public class GameManager : MonoBehaviour
{
    [Header("References")]
    public Animator mainMenuAnim;
    /// <summary>
    /// Set in Awake to the first instance; any later instance destroys its own GameObject.
    /// </summary>
    public static GameManager control;
    public PostProcessVolume postProcessing;
    public GameObject player;
    /// <summary>
    /// GoToScene reports load progress only while this is non-null.
    /// </summary>
    public static GameGuiManager gui;
    public static Menus.PauseMenuManager pauseMenu;
    public static Menus.MenuManager menuManager;
    public EnvironmentLoader environmentLoader;
    public ObjectLoader objectLoader;
    [Header("Other")]
    public UnityEvent onDie;
    public Gun[] guns;
    public Difficulty[] difficulties;
    /// <summary>
    /// Active difficulty values; ChangeSettings sets this to the entry of difficulties picked by
    /// settings.difficulty.
    /// </summary>
    public Difficulty difficulty;
    [Header("In-Game Data")]
    public PlayerData playerData;
    public Vector3 playerPos;
    public bool talkingToNpc;
    public bool endlessMode;
    [Header("Prefabs")]
    public GameObject[] itemPrefabs;
    public GameObject[] enemyPrefabs;
    public GameObject[] bossPrefabs;
    public GameObject[] destroyablePrefabs;
    public GameObject[] throwablePrefabs;
    public GameObject[] objectPrefabs;
    public GameObject[] endlessModeItemPrefabs;
    public GameObject[] dialogPrefabs;
    [Header("Save Data")]
    public SaveData saveData;
    /// <summary>
    /// Scene objects that Save walks; destroyed entries are removed from these lists during Save.
    /// </summary>
    public List<Enemy> enemies;
    public List<Item> items;
    public List<Boss> bosses;
    public List<Door> doors;
    public List<BlastDoor> blastDoors;
    public List<Destroyable> destroyables;
    public List<ObjectPos> objects;
    public List<Throwable> throwables;
    public List<DialogGenerator> dialogs;
    [Header("Scene Load Data")]
    public bool loading;
    [Range(0f, 1f)]
    public float screenShake = 0;
    /// <summary>
    /// Time.time at the last play-time update, so each save adds only the time since then to
    /// playerData.time.
    /// </summary>
    private float timeCounted;
    [Header("Settings")]
    public SettingData settings = new SettingData();

    /// <summary>
    /// A duplicate destroys itself and returns before it can reset the player data held by the
    /// surviving instance.
    /// </summary>
    private void Awake()
    {
        // Singleton
        if (control == null)
        {
            control = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (control != this)
        {
            Destroy(gameObject);
            return;
        }

        // Besides resetting, this writes the fresh player data to TempSave.ken.
        ResetPlayerData();
    }

    private void Start()
    {
        // Settings must be loaded before the menu animator reads skipMenuAnim.
        LoadSettings();
        // The first scene's sceneLoaded event has already fired by Start, so the main-menu case
        // that OnLevelLoad handles is repeated here for it.
        if (SceneManager.GetActiveScene().name == "MainMenu")
            FindObjectOfType<Menus.MainMenuManager>().mainMenuAnim.SetBool("Skip", settings.skipMenuAnim);
        SceneManager.sceneLoaded += OnLevelLoad;
        playerData.scene = SceneManager.GetActiveScene().name;
        endlessMode = playerData.scene == "LEVEL ENDLESS" ? true : false;
    }

    /// <summary>
    /// Example: a screenShake of 0.5 reaches 0 after about half a second; a small overshoot below 0
    /// is set back to 0 on the next frame.
    /// </summary>
    private void Update()
    {
        // Use Time.deltaTime because this game needs uniformity
        if (screenShake > 0)
            screenShake -= 1f * Time.deltaTime;
        else screenShake = 0;
    }

    /// <summary>
    /// Starts a fresh game from the tutorial scene with new player data.
    /// </summary>
    public void New()
    {
        ResetPlayerData();
        StartCoroutine(GoToScene("LEVEL TUTORIAL"));
    }

    /// <summary>
    /// Each group follows the same pattern: clear its saveData list, then let every live object
    /// append its record. Player data is added last and everything is written as JSON text.
    /// </summary>
    public void Save(bool json = false)
    {
        // Endless mode never writes a save file.
        if (endlessMode) return;

        //Update Item states
        saveData.items.Clear();
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i] != null)
            {
                // As Item.Save shows, each Save appends a record to the matching saveData list, so
                // the list is cleared first to avoid duplicates from an earlier save.
                items[i].Save();
            }
            else
            {
                items.Remove(items[i]);
                // Step back so the element shifted into slot i is not skipped: for [a, null, b],
                // removing at i = 1 gives [a, b] and the next pass checks b.
                i--;
            }
        }
        Debug.Log("Saved Item Data");

        //Update Enemy states
        saveData.enemies.Clear();
        for (int i = 0; i < enemies.Count; i++)
        {
            if (enemies[i] != null)
            {
                enemies[i].Save();
            }
            else
            {
                enemies.Remove(enemies[i]);
                i--;
            }
        }
        Debug.Log("Saved Enemy Data");

        //Update Boss states
        saveData.bosses.Clear();
        for (int i = 0; i < bosses.Count; i++)
        {
            if (bosses[i] != null)
            {
                bosses[i].Save();
            }
            else
            {
                bosses.Remove(bosses[i]);
                i--;
            }
        }
        Debug.Log("Saved Boss Data");

        //Update Door states
        saveData.doors.Clear();
        for (int i = 0; i < doors.Count; i++)
        {
            if (doors[i] != null)
            {
                doors[i].Save();
            }
            else
            {
                doors.Remove(doors[i]);
                i--;
            }
        }
        Debug.Log("Saved Door Data");

        //Update Throwable states
        saveData.throwables.Clear();
        for (int i = 0; i < throwables.Count; i++)
        {
            if (throwables[i] != null)
            {
                throwables[i].Save();
            }
            else
            {
                throwables.Remove(throwables[i]);
                i--;
            }
        }
        Debug.Log("Saved Throwable Data");

        //Update Environment Object states
        saveData.objects.Clear();
        // Both object lists are emptied here, before any ObjectPos.Save runs.
        saveData.instantiatedObjects.Clear();
        for (int i = 0; i < objects.Count; i++)
        {
            if (objects[i] != null)
            {
                objects[i].Save();
            }
            else
            {
                objects.Remove(objects[i]);
                i--;
            }
        }
        Debug.Log("Saved Miscellaneous Object Data");

        //Update Destroyable states
        saveData.destroyables.Clear();
        for (int i = 0; i < destroyables.Count; i++)
        {
            if (destroyables[i] != null)
            {
                destroyables[i].Save();
            }
            else
            {
                destroyables.Remove(destroyables[i]);
                i--;
            }
        }
        Debug.Log("Saved Destroyable Data");

        //Update Blast Door states
        saveData.blastDoors.Clear();
        for (int i = 0; i < blastDoors.Count; i++)
        {
            if (blastDoors[i] != null)
            {
                blastDoors[i].Save();
            }
            else
            {
                blastDoors.Remove(blastDoors[i]);
                i--;
            }
        }
        Debug.Log("Saved Blast Door Data");

        //Update Dialog states
        saveData.dialogs.Clear();
        for (int i = 0; i < dialogs.Count; i++)
        {
            if (dialogs[i] != null)
            {
                dialogs[i].Save();
            }
            else
            {
                dialogs.Remove(dialogs[i]);
                i--;
            }
        }
        Debug.Log("Saved Blast Door Data");

        //Update Player states
        playerData.scene = SceneManager.GetActiveScene().name;
        // Example: timeCounted 10 and Time.time 70 add 60 seconds; resetting timeCounted keeps the
        // next save from counting them again.
        playerData.time += Time.time - timeCounted;
        timeCounted = Time.time;
        playerData.playerX = player.transform.position.x;
        playerData.playerY = player.transform.position.y;
        playerData.playerZ = player.transform.position.z;
        // PlayerData is a class, so saveData.player refers to the same object as playerData.
        saveData.player = playerData;
        Debug.Log("Saved Player Data");

        // Save as Json
        if (json)
        {
            // Both branches write the same JsonUtility text; only the file name differs.
            File.WriteAllText(Application.persistentDataPath + "/Save.ken.json", JsonUtility.ToJson(saveData));
        }
        else
        {
            // Save to the default save file
            File.WriteAllText(Application.persistentDataPath + "/Save.ken", JsonUtility.ToJson(saveData));
        }
        Debug.Log("Finished Saving Data");
    }

    /// <summary>
    /// The json flag chooses which of the two save file names is read.
    /// </summary>
    public void Load(bool json = false)
    {
        // Only the requested file counts; if it is missing, New starts a fresh game instead.
        if ((json && File.Exists(Application.persistentDataPath + "/Save.ken.json")) ||
            (!json && File.Exists(Application.persistentDataPath + "/Save.ken")))
        {
            // Stays true until ResetPlayerData clears it.
            loading = true;

            if (json)
            {
                // Load as Json
                saveData = JsonUtility.FromJson<SaveData>(File.ReadAllText(Application.persistentDataPath + "/Save.ken.json"));
            }
            else
            {
                // Load the default save file
                saveData = JsonUtility.FromJson<SaveData>(File.ReadAllText(Application.persistentDataPath + "/Save.ken"));
            }

            // Load Player Data
            playerData = saveData.player;
            // The saved position is rebuilt here, separate from playerData.
            playerPos = new Vector3(saveData.player.playerX, saveData.player.playerY, saveData.player.playerZ);
            Debug.Log("Loaded last saved game");

            // Load Scene
            StartCoroutine(GoToScene(saveData.player.scene));
        }
        else
        {
            New();
        }
    }

    public void Quit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Writes only PlayerData to TempSave.ken. With updateData false, the stored scene, time and
    /// position stay as they are, and the player transform is not read.
    /// </summary>
    public void SavePlayerData(bool updateData = true)
    {
        if (updateData)
        {
            playerData.scene = SceneManager.GetActiveScene().name;
            playerData.time += Time.time - timeCounted;
            timeCounted = Time.time;
            playerData.playerX = player.transform.position.x;
            playerData.playerY = player.transform.position.y;
            playerData.playerZ = player.transform.position.z;
        }

        File.WriteAllText(Application.persistentDataPath + "/TempSave.ken", JsonUtility.ToJson(playerData));
        Debug.Log("Finished Saving Temporary Data");
    }

    /// <summary>
    /// With no temp file, playerData is left unchanged.
    /// </summary>
    public void LoadPlayerData()
    {
        if (!File.Exists(Application.persistentDataPath + "/TempSave.ken"))
            return;

        playerData = JsonUtility.FromJson<PlayerData>(File.ReadAllText(Application.persistentDataPath + "/TempSave.ken"));
    }

    /// <summary>
    /// Play time survives the reset. Both ammo arrays are resized to one slot per gun, and the
    /// fresh data is written to the temp file so a later ReloadLevel starts from it.
    /// </summary>
    public void ResetPlayerData()
    {
        saveData = new SaveData();
        loading = false;
        float time = playerData.time;
        playerData = new PlayerData();
        playerData.ammo = new int[guns.Length];
        playerData.ammoInClip = new int[guns.Length];
        playerData.time = time;
        playerData.scene = SceneManager.GetActiveScene().name;
        playerPos = new Vector3(0, 0, 0);
        SavePlayerData(false);
    }

    /// <summary>
    /// Restarts the scene stored in the temp file with that file's player data; if the file is
    /// absent, the current playerData.scene is used.
    /// </summary>
    public void ReloadLevel()
    {
        LoadPlayerData();
        StartCoroutine(GoToScene(playerData.scene));
    }

    /// <summary>
    /// type 0 is a plain scene change, 1 a win and 2 a loss. Callers must run this through
    /// StartCoroutine.
    /// </summary>
    public IEnumerator GoToScene(string scene, int type = 0)
    {
        if (type == 1) // Win
        {
            playerData.deaths = 0;
            playerData.wins += 1;
            // Only a win writes the temp file, with the new counts and the current position.
            SavePlayerData();
        }
        else if (type == 2) // Lose
        {
            playerData.deaths += 1;
            playerData.wins = 0;
        }

        if (settings.dynamicDifficulty)
        {
            // Two or more deaths step one level easier, else two or more wins step one harder,
            // within the array's bounds. Example: settings.difficulty 1 with deaths 2 gives 0;
            // with deaths 0 and wins 2 and three entries it gives 2.
            int i = playerData.deaths > 1 && settings.difficulty > 0 ? settings.difficulty - 1 :
                playerData.wins > 1 && settings.difficulty < difficulties.Length - 1 ? settings.difficulty + 1 : settings.difficulty;

            // Once ChangeSettings has run, difficulty is the same object as an entry of
            // difficulties, so these copies also change that entry.
            difficulty.enemyDamageMultiplier = difficulties[i].enemyDamageMultiplier;
            difficulty.enemyHealthMultiplier = difficulties[i].enemyHealthMultiplier;
            difficulty.enemySpeedMultiplier = difficulties[i].enemySpeedMultiplier;
            difficulty.playerSpeedMultiplier = difficulties[i].playerSpeedMultiplier;
        }

        // Skip opening animation
        settings.skipMenuAnim = true;

        // Start loading the scene
        AsyncOperation operation = SceneManager.LoadSceneAsync(scene);

        // Without a gui there is no waiting, and the lines below run in the same frame the load
        // starts, before the new scene is active.
        if (GameManager.gui != null)
        {
            while (!operation.isDone)
            {
                // Gets set from 0 to 0.9, hence 0.9. Has to be clamped for some odd reason
                float progress = Mathf.Clamp01(operation.progress / 0.9f);

                GameManager.gui.UpdateProgress(progress);

                // Wait a frame
                yield return null;
            }
        }

        // unpause time if paused
        Time.timeScale = 1f;

        // Recorded here so later saves and ReloadLevel use the new scene.
        playerData.scene = scene;
        endlessMode = scene == "LEVEL ENDLESS" ? true : false;
        Debug.Log("Going to scene: " + scene);
    }

    /// <summary>
    /// Subscribed in Start and runs after every scene load.
    /// </summary>
    void OnLevelLoad(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "MainMenu")
        {
            // Skip animation if the player chose to skip
            FindObjectOfType<Menus.MainMenuManager>().mainMenuAnim.SetBool("Skip", settings.skipMenuAnim);
            // Returning to the menu discards the current run's player data.
            ResetPlayerData();
        }
        if (scene.name == "LEVEL ENDLESS")
        {
            // Each endless run starts from fresh player data.
            ResetPlayerData();
        }

        // Reset lists
        enemies.Clear();

        // Re-applies settings, which also points difficulty back at settings.difficulty's entry
        // after every load.
        ChangeSettings();
    }

    /// <summary>
    /// Runs as a coroutine, started by the caller.
    /// </summary>
    public IEnumerator Die()
    {
        onDie.Invoke();

        // Slow down time for dramatic affect.
        Time.timeScale = 0.3f;
        // WaitForSeconds uses scaled time, so at 0.3 this lasts about 1.7 real seconds. GoToScene
        // later sets timeScale back to 1.
        yield return new WaitForSeconds(0.5f);

        // Story mode reloads the last full save, or a new game if none exists. Endless mode
        // replays the current scene counted as a loss.
        if (!endlessMode)
        {
            // Last saved game
            Load();
        }
        else
        {
            // Restart the current scene as a loss
            StartCoroutine(GoToScene(playerData.scene, 2));

        }

        // These are reset right after the scene load begins, not when it finishes.
        screenShake = 0;
        talkingToNpc = false;
    }

    /// <summary>
    /// Settings are written to Settings.json when the application quits.
    /// </summary>
    public void OnApplicationQuit()
    {
        SaveSettings();
    }

    void SaveSettings()
    {
        File.WriteAllText(Application.persistentDataPath + "/Settings.json", JsonUtility.ToJson(settings));
    }

    /// <summary>
    /// With no settings file, the SettingData defaults stay and ChangeSettings is not called here.
    /// </summary>
    void LoadSettings()
    {
        if (File.Exists(Application.persistentDataPath + "/Settings.json"))
        {
            settings = JsonUtility.FromJson<SettingData>(File.ReadAllText(Application.persistentDataPath + "/Settings.json"));
            ChangeSettings();
        }
    }

    /// <summary>
    /// settings.difficulty must be a valid index into difficulties. Volumes go to the mixer's
    /// exposed parameters unchanged.
    /// </summary>
    public void ChangeSettings()
    {
        SoundManager.sound.mixer.SetFloat("Music Volume", settings.musicVolume);
        SoundManager.sound.mixer.SetFloat("Master Volume", settings.masterVolume);
        QualitySettings.pixelLightCount = settings.pixelLightCount;
        // A brightness b becomes the grey ambient colour (b, b, b), so the default 0 is black.
        RenderSettings.ambientLight = new Color(settings.ambientBrightness, settings.ambientBrightness, settings.ambientBrightness);
        Debug.Log("Set ambient brightness to " + settings.ambientBrightness);

        difficulty = difficulties[settings.difficulty];

        // Post Processing
        Vignette v;
        // Each toggle overrides the enabled flag of that effect in the volume's profile.
        postProcessing.profile.TryGetSettings(out v);
        v.enabled.Override(settings.vignette);
        Bloom b;
        postProcessing.profile.TryGetSettings(out b);
        b.enabled.Override(settings.bloom);
        ColorGrading c;
        postProcessing.profile.TryGetSettings(out c);
        c.enabled.Override(settings.colorGrading);
    }

    /// <summary>
    /// Random.value lies in [0, 1], so Chance(0.25) is true about a quarter of the time and
    /// Chance(0) is never true.
    /// </summary>
    public static bool Chance(float chance)
    {
        return Random.value < chance;
    }
}

// Data types

[System.Serializable]
public class PlayerData
{
    /// <summary>
    /// Load rebuilds playerPos from these three floats.
    /// </summary>
    public float playerX;
    public float playerY;
    public float playerZ;
    /// <summary>
    /// Accumulated play time in seconds, kept across ResetPlayerData.
    /// </summary>
    public float time;
    public int keys;
    public int specialKeys;
    public int healAmmo;
    public bool hasCandle;
    public bool hasMedkit;
    public bool hasBat;
    public int bossesKilled;
    public string scene;
    /// <summary>
    /// Consecutive counts: a win zeroes deaths and a loss zeroes wins, and dynamic difficulty reads
    /// both.
    /// </summary>
    public int deaths;
    public int wins;
    public int reputation = 0;
    public int health = 100;
    /// <summary>
    /// Default length is 9; ResetPlayerData replaces both arrays with one slot per gun.
    /// </summary>
    public int[] ammo = new int[9];
    public int[] ammoInClip = new int[9];
    public int gun = -1;
}

/// <summary>
/// Filled by Item.Save from the item's transform and fields; rotation holds the quaternion's x, y,
/// z and w.
/// </summary>
[System.Serializable]
public class ItemData
{
    public float posX;
    public float posY;
    public float posZ;
    public float rotX;
    public float rotY;
    public float rotZ;
    public float rotW;
    public int id;
    public string itemName;
    public bool destroyOnPickup;
    public bool disabled;
    public string name = "Item";
}

/// <summary>
/// Uses the same position and quaternion layout as ItemData.
/// </summary>
[System.Serializable]
public class EnemyData
{
    public float posX;
    public float posY;
    public float posZ;
    public float rotX;
    public float rotY;
    public float rotZ;
    public float rotW;
    public int health;
    public int id;
    public float dirX;
    public bool dead;
    public string name = "Enemy";
}

[System.Serializable]
public class BossData
{
    public float dirX;
    public float posX;
    public float posY;
    public float posZ;
    public float rotX;
    public float rotY;
    public float rotZ;
    public float rotW;
    public int health;
    public int id;
    public string name = "Boss";
}

[System.Serializable]
public class DoorData
{
    public int index;
    public bool open;
    public bool locked;
    public bool disabled;
    public bool special;
    public bool requireDeadBoss;
    public string name = "Door";
}

[System.Serializable]
public class DialogData
{
    public int index;
    public int dialogNum;
    public int id;
    public DialogBranch currentDialog;
    public float posX;
    public float posY;
    public float posZ;
    public float rotX;
    public float rotY;
    public float rotZ;
    public float rotW;
    public string name = "Dialog";
}

[System.Serializable]
public class BlastDoorData
{
    public int index;
    public bool open;
    public string name = "BlastDoor";
}

[System.Serializable]
public class DestroyableData
{
    public float posX;
    public float posY;
    public float posZ;
    public float rotX;
    public float rotY;
    public float rotZ;
    public float rotW;
    public int id;
    public int health;
    public string name = "Destroyable";
}

[System.Serializable]
public class ThrowableData
{
    public float posX;
    public float posY;
    public float posZ;
    public float rotX;
    public float rotY;
    public float rotZ;
    public float rotW;
    public int id;
    public string name = "Throwable";
}

[System.Serializable]
public class ObjectData
{
    public int id;
    public int index;
    public float posX;
    public float posY;
    public float posZ;
    public float rotX;
    public float rotY;
    public float rotZ;
    public float rotW;
    public bool instantiated;
    public string name = "Object";
}

/// <summary>
/// The lists start empty, so Save can clear and refill them on a new SaveData.
/// </summary>
[System.Serializable]
public class SaveData
{
    public List<EnemyData> enemies = new List<EnemyData>();
    public List<BossData> bosses = new List<BossData>();
    public List<ItemData> items = new List<ItemData>();
    public List<DoorData> doors = new List<DoorData>();
    public List<BlastDoorData> blastDoors = new List<BlastDoorData>();
    public List<DestroyableData> destroyables = new List<DestroyableData>();
    public List<ThrowableData> throwables = new List<ThrowableData>();
    public List<ObjectData> objects = new List<ObjectData>();
    public List<ObjectData> instantiatedObjects = new List<ObjectData>();
    public List<DialogData> dialogs = new List<DialogData>();
    public List<DialogData> instantiatedDialogs = new List<DialogData>();
    public PlayerData player = new PlayerData();
}

/// <summary>
/// These defaults apply when Settings.json is missing; difficulty 1 must exist in difficulties.
/// </summary>
[System.Serializable]
public class SettingData
{
    public float ambientBrightness = 0;
    public float masterVolume = 1;
    public float musicVolume = 1;
    public int pixelLightCount = 20;
    public bool vignette = true;
    public bool bloom = true;
    public bool disableClickToAim = true;
    public bool colorGrading = true;
    public bool showAmmoAsClips = false;
    public bool showScreenBlood = true;
    public bool skipMenuAnim = false;
    public bool dynamicDifficulty = true;
    public bool debugCommands = false;
    public int healthBar = 0;
    public int difficulty = 1;
}

/// <summary>
/// Multipliers default to 1. ChangeSettings selects an entry, and dynamic difficulty copies four of
/// its multipliers.
/// </summary>
[System.Serializable]
public class Difficulty
{
    public string name = "Difficulty";
    [Header("Enemies")]
    public float enemyDamageMultiplier = 1;
    public float enemyHealthMultiplier = 1;
    public float enemySpeedMultiplier = 1;
    [Header("Player")]
    public float playerSpeedMultiplier = 1;
    public int healthPerHeal = 50;
    public bool discardBullets = false;
    public bool useHealthCap = false;
    public bool aimingSlowsPlayer = false;
}
