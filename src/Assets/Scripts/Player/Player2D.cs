/*
 * Drives the 2D player character each frame. It reads input to switch between a candle, a gun and
 * a medkit held in the arms, aims and fires the gun with queued bursts and recoil, reloads through
 * coroutines, swings a bat as a fan of raycasts, and carries and throws loose objects. The trigger
 * callbacks fill the pickup, interaction and note lists and the door and throwable references, and
 * Update consumes them when "Use" is pressed, with one shared timestamp acting as a cooldown.
 * Health, ammo, keys, owned items and the current gun index live in
 * GameManager.control.playerData, and using pickups, interactables and notes writes a save through
 * GameManager.control.Save.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Awake also reads every AudioSource on the object, and the code indexes them as 0 for general
/// sounds, 1 for footsteps and 2 for gunshots, so at least three are expected.
/// </summary>
[RequireComponent(typeof(Animator))]
public class Player2D : MonoBehaviour
{

    /// <summary>
    /// Scales the mouse position only in the debug line drawn by Aim. The real aim direction uses
    /// the screen-to-render-texture ratio instead.
    /// </summary>
    public float mouseMultiplier = 1f;
    Animator anim;
    [Header("Prefabs")]

    public GameObject laserPrefab;
    public GameObject shotLaserPrefab;

    public GameObject hitPrefab;
    /// <summary>
    /// Floating text bubble used for door messages and pickup names. Door messages write to its
    /// first grandchild's TextMeshPro text, pickups write through its SpeechBubble component, and
    /// both fire "Fade Out" and destroy it after 6 s.
    /// </summary>
    public GameObject textPrefab;
    public GameObject enemyHitPrefab;
    [Header("Gun And Item Information")]

    LineRenderer laser;
    /// <summary>
    /// Gun data in use. Start and Equip reload it from GameManager.control.guns using
    /// playerData.gun, so it follows that index rather than holding its own state.
    /// </summary>
    public Gun gun;
    /// <summary>
    /// Only shifts the end of the debug line drawn in Aim.
    /// </summary>
    public float aimOffsetY;
    /// <summary>
    /// Muzzle point. Its position and rotation are the origin of the laser raycast, the muzzle
    /// flash and every bullet.
    /// </summary>
    public Transform shot;
    public LayerMask layerMask;

    /// <summary>
    /// Arm rotation from the previous Aim call, used as the start of the Slerp so the arms ease
    /// toward the mouse instead of snapping.
    /// </summary>
    Quaternion lastRot = Quaternion.identity;
    /// <summary>
    /// Recoil angle in degrees added to the aim. Fire raises it and Update pulls it back toward
    /// zero at 30 degrees per second. For example, an offset of 6 at 60 fps loses 0.5 per frame and
    /// is gone after about 0.2 s.
    /// </summary>
    public float shotOffset;

    /// <summary>
    /// True while the aim branch ran on the last frame. It lets UpdateStand call
    /// GameManager.gui.UpdateCamera only on the frames where aiming starts or stops.
    /// </summary>
    public bool aiming;
    /// <summary>
    /// Shots queued but not yet fired. Each trigger pull adds gun.burstAmount, and the queue drains
    /// one shot per burstDelay interval whether or not the clip has rounds.
    /// </summary>
    int burstAmount;
    [Header("Item Information")]

    public Transform arms;
    /// <summary>
    /// Held item objects indexed by equip id, as Equip's ownership checks show: 0 candle, 1 gun, 2
    /// medkit. Equip keeps at most one of them active.
    /// </summary>
    public Transform[] items;
    /// <summary>
    /// Id of the item in hand, or -1 when nothing is held.
    /// </summary>
    public int equipped;
    [Header("Interaction Information")]

    public List<Item> pickups;
    public List<Interactable> interactions;
    public List<Note> notes;
    /// <summary>
    /// thrower is the object currently carried above the arms. throwable is the object in reach
    /// that "Use" would pick up.
    /// </summary>
    public Throwable thrower;
    public Throwable throwable;
    /// <summary>
    /// Door whose trigger the player stands in. Only the most recently entered door is kept, and
    /// leaving any door trigger clears it.
    /// </summary>
    public Door openableDoor;

    /// <summary>
    /// Time.time before which actions are blocked. Use, firing, the bat swing and reload all read
    /// and set it, and healing waits an extra 0.5 s past it.
    /// </summary>
    public float delay;
    /// <summary>
    /// Earliest time the next queued burst shot may fire. Shots are spaced 1 / gun.fireRate apart.
    /// </summary>
    public float burstDelay;
    [Header("Sound Settings")]

    AudioSource[] audioSources;
    /// <summary>
    /// itemSounds is indexed by Item.sound and Interactable.sound, noteSounds by Note.id,
    /// dialogSounds by Interactable.sound, and footstepSounds by the sound manager's index or a
    /// FootstepSoundOverride id.
    /// </summary>
    public AudioClip[] itemSounds;
    public AudioClip[] noteSounds;
    public AudioClip[] dialogSounds;
    public AudioClip[] footstepSounds;
    public AudioClip hitSound;

    void Awake()
    {
        // The order of this array decides which source plays general sounds, footsteps and
        // gunshots.
        audioSources = GetComponents<AudioSource>();
        anim = GetComponent<Animator>();
    }

    // Start is called before the first frame update
    void Start()
    {
        // Registers this object as the game's player before a loaded position is applied.
        GameManager.control.player = gameObject;
        if (GameManager.control.loading) transform.position = GameManager.control.playerPos;

        // A negative gun index means no gun is owned, so the serialized gun is kept in that case.
        if (GameManager.control.playerData.gun >= 0) gun = GameManager.control.guns[GameManager.control.playerData.gun];
    }

    // Update is called once per frame
    void Update()
    {
        // A time scale of zero means the game is paused, and all player input is skipped.
        if (Time.timeScale == 0) return;
        // While crawling, items and aiming are unavailable and UpdateCrawl only handles facing and
        // dropping a carried object.
        if (!GetComponent<CharacterController2D>().crawling)
        {
            UpdateStand();
        }
        else
        {
            UpdateCrawl();
        }
        // Recoil decays in whichever direction it points, moving toward zero by 30 degrees per
        // second.
        if (shotOffset > 0)
        {
            shotOffset -= 30 * Time.deltaTime;
        }
        else if (shotOffset < 0)
        {
            shotOffset += 30 * Time.deltaTime;
        }

        // One "Use" press is handled by the first category that applies, in this order: pickups,
        // door, interactables, notes. Each branch then sets a 0.5 s cooldown.
        if (Input.GetButtonDown("Use") && pickups.Count > 0 && delay < Time.time)
        {
            for (int i = 0; i < pickups.Count; i++)
            {
                Use(pickups[i]);
            }
            delay = Time.time + 0.5f;
        }
        else if (Input.GetButtonDown("Use") && openableDoor != null && delay < Time.time)
        {
            // A normal door needs at least one key and a special door needs at least one special
            // key when locked. A message is shown for the first blocking reason found, and
            // Open(false) runs afterwards whether or not a message was shown.
            if (openableDoor.locked && GameManager.control.playerData.keys < 1 && !openableDoor.special || openableDoor.locked && GameManager.control.playerData.specialKeys < 1 && openableDoor.special)
            {
                // The text spawns 3 units above the door, fades through its Animator and is
                // destroyed after 6 s.
                GameObject text = Instantiate(textPrefab, openableDoor.transform.position + new Vector3(0, 3), openableDoor.transform.rotation);
                text.transform.GetChild(0).GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().text = "It's Locked.";
                text.GetComponentInChildren<Animator>().SetTrigger("Fade Out");
                Destroy(text, 6f);
            }
            else if (openableDoor.disabled)
            {
                GameObject text = Instantiate(textPrefab, openableDoor.transform.position + new Vector3(0, 3), openableDoor.transform.rotation);
                text.transform.GetChild(0).GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().text = "It's blocked from the other side.";
                text.GetComponentInChildren<Animator>().SetTrigger("Fade Out");
                Destroy(text, 6f);
            }
            else if (openableDoor.requireDeadBoss && GameManager.control.bosses.Count > 0)
            {
                GameObject text = Instantiate(textPrefab, openableDoor.transform.position + new Vector3(0, 3), openableDoor.transform.rotation);
                text.transform.GetChild(0).GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().text = "Kill the boss first.";
                text.GetComponentInChildren<Animator>().SetTrigger("Fade Out");
                Destroy(text, 6f);
            }
            openableDoor.Open(false);
            delay = Time.time + 0.5f;
        }
        else if (Input.GetButtonDown("Use") && interactions.Count > 0 && delay < Time.time)
        {
            for (int i = 0; i < interactions.Count; i++)
            {
                Interact(interactions[i]);
            }
            delay = Time.time + 0.5f;
        }
        else if (Input.GetButtonDown("Use") && notes.Count > 0 && delay < Time.time)
        {
            for (int i = 0; i < notes.Count; i++)
            {
                Read(notes[i]);
            }
            delay = Time.time + 0.5f;
        }
    }

    /// <summary>
    /// Handles input while standing: item switching, debug cheats, carrying and throwing, healing,
    /// aiming and firing, the bat and reloading, in that order each frame.
    /// </summary>
    void UpdateStand()
    {
        if (!GameManager.control.talkingToNpc)
        {
            // Number keys 1 to 3 request items 0 to 2, and Equip ignores a request for an item
            // that is not owned. Switching is disabled while talking to an NPC.
            if (Input.GetKeyDown("1"))
            {
                Equip(0);
            }
            else if (Input.GetKeyDown("2"))
            {
                Equip(1);
            }
            else if (Input.GetKeyDown("3"))
            {
                Equip(2);
            }

            // The raw scroll value is truncated to an int, so only a step with magnitude of at
            // least 1 changes the index, and the result must not pass the last item. For example,
            // with equipped 1, a raw value of 1 and three items, this calls Equip(2).
            if (Mathf.Abs(Input.GetAxis("Mouse ScrollWheel")) > 0)
            {
                if (items.Length - 1 >= equipped + (int)Input.GetAxisRaw("Mouse ScrollWheel"))
                {
                    Equip(equipped + (int)Input.GetAxisRaw("Mouse ScrollWheel"));
                }
            }
        }



        // Cheat keys, active only when the debugCommands setting is on.
        if (GameManager.control.settings.debugCommands)
        {
            if (Input.GetKey("g"))
            {
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    // Shift+G adds three clips' worth of reserve ammo to every slot. It indexes
                    // guns with the same i as ammo, so guns needs at least as many entries as
                    // ammo.
                    for (int i = 0; i < GameManager.control.playerData.ammo.Length; i++) GameManager.control.playerData.ammo[i] += GameManager.control.guns[i].ammoPerClip * 3;
                }
                else
                {
                    // G held with a digit key selects the gun of that index and equips slot 1.
                    // Only indices 0 to 9 have a matching digit key.
                    for (int i = 0; i < GameManager.control.guns.Length; i++)
                    {
                        if (Input.GetKey(i.ToString()))
                        {
                            GameManager.control.playerData.gun = i;
                            Equip(1);
                        }
                    }
                }
            }
            else if (Input.GetKeyDown("b"))
            {
                GameManager.control.playerData.hasBat = true;
            }
            else if (Input.GetKeyDown("c"))
            {
                GameManager.control.playerData.hasCandle = true;
                Equip(0);
            }
            else if (Input.GetKeyDown("m"))
            {
                GameManager.control.playerData.hasMedkit = true;
                Equip(2);
            }
            else if (Input.GetKeyDown("k"))
            {
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    GameManager.control.playerData.specialKeys++;
                }
                else
                {
                    GameManager.control.playerData.keys++;
                }
            }
        }



        // Picking up: zero gravity, disabled colliders and zeroed spin let the object ride along
        // with the arms without colliding with the player. From the next frame the carry branch
        // below runs.
        if (throwable != null && Input.GetButtonDown("Use"))
        {
            throwable.GetComponent<Rigidbody2D>().gravityScale = 0;
            anim.SetBool("Holding", true);
            anim.SetBool("Heavy", throwable.heavy);
            thrower = throwable;


            Collider2D[] colliders = thrower.GetComponents<Collider2D>();
            foreach (var col in colliders)
            {
                col.enabled = false;
            }


            thrower.GetComponent<Rigidbody2D>().angularVelocity = 0f;
        }
        else if (thrower != null)
        {
            // The carried object sits at the arms, one unit higher if heavy, with x snapped to the
            // player's x.
            Vector3 pos = thrower.heavy ? arms.transform.position + new Vector3(0, 1) : arms.transform.position;
            pos.x = transform.position.x;
            thrower.transform.position = pos;

            // Equip(-1) matches none of Equip's ownership checks, so hands stay empty every frame
            // while carrying.
            Equip(-1);
            if (Input.GetButton("Aim") || GameManager.control.settings.disableClickToAim)
            {
                // The mouse position is in screen pixels, while the main camera renders to a
                // texture, so the position is divided by screen size over texture size. For
                // example, on a 1920-wide screen with a 480-wide texture the ratio is 4, and mouse
                // x 960 becomes 240.
                float ratio_x = (float)Screen.width / Camera.main.targetTexture.width;
                float ratio_y = (float)Screen.height / Camera.main.targetTexture.height;
                Vector2 direction = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x / ratio_x, Input.mousePosition.y / ratio_y, 1f)) - arms.position;
                // Atan2 gives the aim angle from the arms to the mouse, with 0 degrees pointing
                // right and 90 pointing up.
                float radians = Mathf.Atan2(direction.y, direction.x);
                float angle = Mathf.Rad2Deg * radians;
                // Light objects turn to point along the aim, while heavy ones stay level and only
                // the throw direction follows the mouse.
                if (!thrower.heavy)
                {
                    arms.transform.rotation = Quaternion.Euler(0f, 0f, angle);
                    thrower.transform.rotation = Quaternion.Euler(0f, 0f, angle);
                }
                else
                {
                    arms.transform.rotation = Quaternion.identity;
                    thrower.transform.rotation = Quaternion.identity;
                }
                // Copying the player's facing sign into both scale axes gives a (-1, -1) scale
                // when facing left, which equals an extra half turn on top of the aim rotation.
                Vector3 localScale = arms.transform.localScale;
                localScale.x = transform.localScale.x;
                localScale.y = transform.localScale.x;
                arms.transform.localScale = localScale;
                thrower.transform.localScale = localScale;

                Cursor.visible = false;

                Debug.DrawRay(thrower.transform.position, Quaternion.Euler(0f, 0f, angle) * Vector2.right * 20f);




                // Throw: gravity is restored, a 5000 force is pushed along the aim, and colliders
                // are re-enabled before thrower is cleared.
                if (Input.GetButtonDown("Fire1"))
                {
                    Rigidbody2D rb = thrower.GetComponent<Rigidbody2D>();
                    rb.gravityScale = 1;
                    rb.AddForce(Quaternion.Euler(0, 0, angle) * Vector2.right * 5000);

                    // Disconnects this throwable ...
                    Collider2D[] colliders = thrower.GetComponents<Collider2D>();
                    foreach (var col in colliders)
                    {
                        col.enabled = true;
                    }
                    thrower = null;
                }
            }

        }
        else
        {
            // Nothing is carried, so the holding pose is turned off.
            anim.SetBool("Holding", false);
        }

        // Healing needs the medkit in hand, health under 100 and a heal charge left. delay is set
        // to the current time, so the + 0.5 check spaces heals half a second apart. For example,
        // 80 health plus healthPerHeal 30 gives 110, which is clamped to 100 only when the
        // difficulty uses the health cap.
        if (Input.GetButtonDown("Fire1") && GameManager.control.playerData.health < 100 && GameManager.control.playerData.healAmmo > 0 && equipped == 2 && delay + 0.5f < Time.time)
        {
            anim.SetTrigger("Use");
            GameManager.control.playerData.health += GameManager.control.difficulty.healthPerHeal;
            if (GameManager.control.difficulty.useHealthCap && GameManager.control.playerData.health > 100) GameManager.control.playerData.health = 100;
            GameManager.control.playerData.healAmmo--;
            delay = Time.time;
        }

        // && binds tighter than ||, so the gun aims either while "Aim" is held, or when
        // click-to-aim is disabled and the game is not paused and no note is open. In both cases
        // the gun must be equipped.
        if (Input.GetButton("Aim") && equipped == 1 || GameManager.control.settings.disableClickToAim && equipped == 1 && !GameManager.gui.GetComponent<Menus.PauseMenuManager>().IsPaused && !GameManager.gui.note.activeSelf)
        {


            // The laser sight is created on the first aim frame for guns that have one. Leaving
            // aim or calling Equip destroys it.
            if (laser == null && gun.laserSight) laser = Instantiate(laserPrefab, shot.position, shot.rotation).GetComponent<LineRenderer>();

            // The camera switch runs only on the frame aiming starts, because aiming stays true
            // until the else branch resets it.
            if (!aiming) GameManager.gui.UpdateCamera(1);

            Aim();



            // Manual guns queue a burst per press and automatic guns queue one whenever the
            // trigger is held and the cooldown allows. The cooldown covers the whole burst. For
            // example, fireRate 10 and burstAmount 3 give a 0.3 s delay with shots 0.1 s apart.
            if (Input.GetButtonDown("Fire1") && delay < Time.time && gun.type == Gun.GunType.Manual)
            {
                burstAmount += gun.burstAmount;
                delay = Time.time + 1f / gun.fireRate * gun.burstAmount;
            }
            else if (Input.GetButton("Fire1") && delay < Time.time && gun.type == Gun.GunType.Automatic)
            {
                burstAmount += gun.burstAmount;
                delay = Time.time + 1f / gun.fireRate * gun.burstAmount;
            }



            // Each queued shot uses one round from the current gun's clip. With an empty clip it
            // plays the dry-fire sound instead, and still uses up the queued shot at the same
            // pace.
            if (burstAmount > 0 && burstDelay < Time.time && GameManager.control.playerData.ammoInClip[GameManager.control.playerData.gun] > 0)
            {
                burstAmount--;
                GameManager.control.playerData.ammoInClip[GameManager.control.playerData.gun]--;

                Fire();
                burstDelay = Time.time + 1f / gun.fireRate;
            }
            else if (burstAmount > 0 && burstDelay < Time.time)
            {
                burstAmount--;
                PlaySound(gun.noAmmoSound);
                burstDelay = Time.time + 1f / gun.fireRate;
            }
        }
        else
        {
            // Leaving aim removes the laser, restores the camera and cursor, and resets the arms
            // to level with unit scale.
            if (laser != null) Destroy(laser.gameObject);

            if (aiming) GameManager.gui.UpdateCamera(0);
            aiming = false;
            arms.transform.rotation = Quaternion.Euler(0, 0, 0);
            Vector3 scale = arms.transform.localScale;
            scale.x = 1;
            scale.y = 1;
            arms.transform.localScale = scale;

            // Only the gun object is hidden, so equipped stays 1. Aim re-activates it on the next
            // aim frame.
            items[1].gameObject.SetActive(false);

            Cursor.visible = true;

            anim.SetBool("Aiming", false);
        }


        // The bat needs no equipped item, only ownership, and has a 0.3 s cooldown.
        if (Input.GetButtonDown("Middle Mouse") && delay < Time.time && GameManager.control.playerData.hasBat)
        {
            Hit();
            delay = Time.time + 0.3f;
        }

        // Reloading needs the gun in hand, room in the clip and reserve ammo. The cooldown assumes
        // a full clip for per-bullet guns: ammoPerClip 6 and reloadTime 0.5 block actions for 3 s
        // even when fewer rounds are loaded.
        if (Input.GetButtonDown("Reload") && delay < Time.time && equipped == 1 && GameManager.control.playerData.ammoInClip[GameManager.control.playerData.gun] < gun.ammoPerClip && GameManager.control.playerData.ammo[GameManager.control.playerData.gun] > 0)
        {
            StartCoroutine(Reload());
            delay = Time.time + (gun.reloadPerBullet ? gun.ammoPerClip * gun.reloadTime : gun.reloadTime);
        }

    }


    /// <summary>
    /// Crawling keeps only the candle, or nothing if the candle is not owned, by calling Equip(0)
    /// every frame. It sets facing from horizontal speed and drops any carried object.
    /// </summary>
    void UpdateCrawl()
    {
        Equip(0);

        // With zero horizontal speed the current facing is kept.
        if (GetComponent<Rigidbody2D>().velocity.x < 0)
        {
            Vector3 localScale = transform.localScale;
            localScale.x = -1f;
            transform.localScale = localScale;
        }
        else if (GetComponent<Rigidbody2D>().velocity.x > 0f)
        {
            Vector3 localScale = transform.localScale;
            localScale.x = 1f;
            transform.localScale = localScale;
        }
        // A carried object is dropped in place with gravity and colliders restored, and no throw
        // force is applied.
        if (thrower == null) return;
        Rigidbody2D rb = thrower.GetComponent<Rigidbody2D>();
        rb.gravityScale = 1;

        // Disconnects this throwable ...
        Collider2D[] colliders = thrower.GetComponents<Collider2D>();
        foreach (var col in colliders)
        {
            col.enabled = true;
        }
        thrower = null;
    }

    /// <summary>
    /// Hits are ignored once health is below zero. The hit that brings health to zero or below
    /// starts the death coroutine and raises screen shake from 1 to 3.
    /// </summary>
    public void Damage(int damage)
    {
        if (GameManager.control.playerData.health < 0) return;
        GameManager.control.screenShake = 1f;
        GameManager.control.playerData.health -= damage;
        if (GameManager.control.playerData.health <= 0)
        {
            StartCoroutine(GameManager.control.Die());
            GameManager.control.screenShake = 3;
        }
    }

    /// <summary>
    /// Source 0 is shared, so a new sound replaces one still playing. Pitch varies by ±15% and is
    /// scaled by time scale, so slowed time also lowers pitch.
    /// </summary>
    public void PlaySound(AudioClip sound)
    {
        audioSources[0].pitch = Random.Range(0.85f, 1.15f) * Time.timeScale;
        audioSources[0].clip = sound;
        audioSources[0].Play();
    }

    /// <summary>
    /// Plays on source 1 the footstep clip chosen by the sound manager. A collider within 0.5 units
    /// below on layerMask that has a FootstepSoundOverride replaces the clip with the entry at its
    /// id.
    /// </summary>
    public void FootStep()
    {
        audioSources[1].pitch = Random.Range(0.85f, 1.15f) * Time.timeScale;
        audioSources[1].clip = footstepSounds[SoundManager.sound.soundIndex];

        RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.down, .5f, layerMask);

        if (hit.collider != null)
        {
            if (hit.collider.GetComponent<FootstepSoundOverride>() != null)
            {
                audioSources[1].clip = footstepSounds[hit.collider.GetComponent<FootstepSoundOverride>().id];
            }
        }



        audioSources[1].Play();
    }

    /// <summary>
    /// Sets the used sprite, starts the dialog if there is one, fires the onInteract event and
    /// plays a dialog or item sound, then saves. Removing the interactable from the list stops
    /// another press from triggering it until the player re-enters its trigger.
    /// </summary>
    void Interact(Interactable interaction)
    {
        interaction.GetComponent<SpriteRenderer>().sprite = interaction.sprites[2];
        if (interaction.GetComponent<DialogGenerator>() != null) interaction.GetComponent<DialogGenerator>().StartDialog(interaction.GetComponent<DialogGenerator>().dialog);
        interaction.onInteract.Invoke();
        interactions.Remove(interaction);
        if (interaction.GetComponent<DialogGenerator>() != null)
        {
            PlaySound(dialogSounds[interaction.sound]);
        }
        else
        {
            PlaySound(itemSounds[interaction.sound]);
        }
        GameManager.control.Save(false);
    }

    /// <summary>
    /// Applies the pickup's effect chosen by its id. Gun ids set playerData.gun, add that slot's
    /// ammo and equip slot 1. The indices used require an ammo array of at least 9 entries. An id
    /// matched by no branch skips the effect, but the sound, name bubble, removal and save below
    /// still happen.
    /// </summary>
    void Use(Item item)
    {

        if (item.id == 0)
        {
            GameManager.control.playerData.keys++;
        }
        else if (item.id == 1)
        {
            GameManager.control.playerData.specialKeys++;
        }
        else if (item.id == 2)
        {
            GameManager.control.playerData.ammo[0] += 16;
            GameManager.control.playerData.ammo[2] += 24;
            GameManager.control.playerData.ammo[3] += 12;
            GameManager.control.playerData.ammo[7] += 100;
            GameManager.control.playerData.ammo[8] += 100;
        }
        else if (item.id == 3)
        {
            GameManager.control.playerData.healAmmo++;
        }
        else if (item.id == 4)
        {
            GameManager.control.playerData.healAmmo += 2;
        }
        else if (item.id == 5)
        {
            GameManager.control.playerData.hasCandle = true;
            Equip(0);
        }
        else if (item.id == 6)
        {
            GameManager.control.playerData.gun = 0;
            GameManager.control.playerData.ammo[0] += 16;
            Equip(1);
        }
        else if (item.id == 7)
        {
            GameManager.control.playerData.hasMedkit = true;
            Equip(2);
        }
        else if (item.id == 8)
        {
            GameManager.control.playerData.hasBat = true;
        }
        else if (item.id == 9)
        {
            GameManager.control.playerData.gun = 1;
            GameManager.control.playerData.ammo[1] += 18;
            Equip(1);
        }
        else if (item.id == 10)
        {
            GameManager.control.playerData.gun = 2;
            GameManager.control.playerData.ammo[2] += 24;
            Equip(1);
        }
        else if (item.id == 11)
        {
            GameManager.control.playerData.gun = 3;
            GameManager.control.playerData.ammo[3] += 36;
            Equip(1);
        }
        else if (item.id == 12)
        {
            GameManager.control.playerData.gun = 4;
            GameManager.control.playerData.ammo[4] += 14;
            Equip(1);
        }
        else if (item.id == 13)
        {
            GameManager.control.playerData.ammo[1] += 18;
            GameManager.control.playerData.ammo[4] += 18;
        }
        else if (item.id == 14)
        {
            GameManager.control.playerData.ammo[0] += 16;
            GameManager.control.playerData.ammo[2] += 24;
            GameManager.control.playerData.ammo[3] += 12;
            GameManager.control.playerData.ammo[1] += 18;
            GameManager.control.playerData.ammo[4] += 18;
            GameManager.control.playerData.ammo[7] += 100;
            GameManager.control.playerData.ammo[8] += 100;
        }
        else if (item.id == 15)
        {
            GameManager.control.playerData.gun = 5;
            GameManager.control.playerData.ammo[5] += 200;
            Equip(1);
        }
        else if (item.id == 16)
        {
            GameManager.control.playerData.gun = 6;
            GameManager.control.playerData.ammo[6] += 20;
            Equip(1);


        }
        else if (item.id == 17)
        {
            // Same grant as the Shift+G cheat: three clips' worth for every ammo slot.
            for (int i = 0; i < GameManager.control.playerData.ammo.Length; i++) GameManager.control.playerData.ammo[i] += GameManager.control.guns[i].ammoPerClip * 3;
        }
        else if (item.id == 18)
        {
            GameManager.control.playerData.gun = 7;
            GameManager.control.playerData.ammo[7] += 100;
            Equip(1);
        }
        else if (item.id == 19)
        {
            GameManager.control.playerData.gun = 8;
            GameManager.control.playerData.ammo[8] += 100;
            Equip(1);


        }




        // After the effect the item's sound plays and its name floats 3 units above it for 6 s.
        PlaySound(itemSounds[item.sound]);

        var text = Instantiate(textPrefab, item.transform.position + new Vector3(0, 3), transform.rotation);
        text.GetComponent<SpeechBubble>().text.text = item.itemName;
        text.GetComponentInChildren<Animator>().SetTrigger("Fade Out");
        Destroy(text, 6f);

        // The item leaves the list, then is either destroyed at once or kept with its used sprite
        // and marked disabled, which makes both trigger callbacks ignore it.
        pickups.Remove(item);
        if (item.destroyOnPickup)
        {
            DestroyImmediate(item.gameObject);
        }
        else
        {
            item.GetComponent<SpriteRenderer>().sprite = item.sprites[2];
            item.disabled = true;
        }
        
        GameManager.control.Save(false);

    }

    /// <summary>
    /// Plays the note's sound, shows it in the GUI and saves. The note is dropped from the list so
    /// a second press does not reopen it until the player re-enters its trigger.
    /// </summary>
    void Read(Note note)
    {
        PlaySound(noteSounds[note.id]);
        Debug.Log("activating note");
        GameManager.gui.OpenNote(note.title, note.body, note.id);
        GameManager.control.Save(false);
        notes.Remove(note);
        note.GetComponent<SpriteRenderer>().sprite = note.sprites[0];
        Debug.Log("activated note");
    }


    /// <summary>
    /// Points the arms at the mouse while aiming, turns the arms to the player's facing, and
    /// updates the laser sight. It also marks aiming active and shows the gun with its aiming pose.
    /// </summary>
    void Aim()
    {
        aiming = true;
        items[1].gameObject.SetActive(true);
        anim.SetBool("Aiming", true);
        Debug.DrawLine(arms.transform.position, new Vector3(Camera.main.transform.GetChild(0).GetComponent<Camera>().ScreenToWorldPoint(new Vector3(Input.mousePosition.x * mouseMultiplier, Input.mousePosition.y * mouseMultiplier, 1)).x - transform.position.x, Camera.main.transform.GetChild(0).GetComponent<Camera>().ScreenToWorldPoint(new Vector3(Input.mousePosition.x * mouseMultiplier, Input.mousePosition.y * mouseMultiplier, 1)).y - transform.position.y - aimOffsetY));
        float ratio_x = (float)Screen.width / Camera.main.targetTexture.width;
        float ratio_y = (float)Screen.height / Camera.main.targetTexture.height;
        Vector2 direction = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x / ratio_x, Input.mousePosition.y / ratio_y, 1f)) - arms.position;
        float radians = Mathf.Atan2(direction.y, direction.x);
        float angle = Mathf.Rad2Deg * radians;
        // Each call covers 20% of the remaining turn, so from 0 to a 90-degree target the arms
        // reach 18 and then 32.4 degrees. Recoil is multiplied by the facing sign so it mirrors
        // when the player faces left.
        arms.transform.rotation = Quaternion.Slerp(lastRot, Quaternion.Euler(0f, 0f, angle + shotOffset * transform.localScale.x), 0.2f);
        lastRot = arms.transform.rotation;

        Vector3 localScale = arms.transform.localScale;
        localScale.x = transform.localScale.x;
        localScale.y = transform.localScale.x;
        
        arms.transform.localScale = localScale;
        Cursor.visible = false;

        // The ray reaches 50 units from the muzzle along its facing. A missed raycast leaves
        // hit.point at Vector2.zero, which is what the check below tests.
        RaycastHit2D hit = Physics2D.Raycast(shot.position, shot.rotation * Vector2.right, 50, layerMask);

        if (laser != null)
        {
            laser.SetPosition(0, shot.position);
            if (hit.point != Vector2.zero)
            {
                laser.SetPosition(1, hit.point);
            }
            else
            {
                // With no hit, the beam ends 50 units from the player's position along the muzzle
                // direction.
                laser.SetPosition(1, transform.position + (shot.rotation * transform.right * 50));
            }
        }
        Debug.DrawRay(shot.position, transform.position + (shot.rotation * transform.right * 50));
    }

    /// <summary>
    /// Fires one shot: screen shake, a randomly sized and flipped muzzle flash parented to the
    /// muzzle, then gun.bulletAmount bullets, an ejected casing and added recoil.
    /// </summary>
    void Fire()
    {
        GameManager.control.screenShake = 0.7f;
        GameObject flash = Instantiate(gun.muzzleFlashPrefab, shot.position + new Vector3(0, 0, -1), shot.rotation, shot);
        flash.transform.localScale = new Vector3(Random.Range(0.8f, 1.5f), Random.Range(-1f, 1f), 1);

        for (int i = 0; i < gun.bulletAmount; i++)
        {
            anim.SetTrigger("Fire");

            audioSources[2].pitch = Random.Range(1f, 1.1f) * Time.timeScale;
            audioSources[2].clip = gun.shotSound;
            audioSources[2].Play();


            // Each bullet starts from the arm rotation plus a random spread within ±gun.spread
            // degrees, and is pushed along its own x axis.
            Quaternion rot = arms.rotation;
            rot = rot * Quaternion.Euler(0, 0, Random.Range(-gun.spread, gun.spread));
            GameObject bullet = Instantiate(gun.bulletPrefab, shot.position, rot);
            bullet.GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(gun.bulletVelocity, 0), ForceMode2D.Force);

            // Enemies within 20 units of a point 2 units above the player get cooldown set to 600,
            // once for each bullet.
            Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position + new Vector3(0, 2, 0), 20);
            foreach (Collider2D col in colliders)
            {

                if (col.GetComponent<Enemy>() != null)
                {
                    col.GetComponent<Enemy>().cooldown = 600;
                }
            }
        }
        if (gun.bulletCasingPrefab != null)
        {
            GameObject bulletCase = Instantiate(gun.bulletCasingPrefab, GameManager.control.environmentLoader.transform, true);
            bulletCase.transform.position = items[1].position;
            bulletCase.transform.rotation = arms.transform.rotation;
            // The casing is parented to the environment loader and pushed backward relative to
            // facing and upward by random amounts.
            bulletCase.GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(Random.Range(-100, -250) * arms.transform.localScale.x, Random.Range(75, 350)), ForceMode2D.Force);
        }
        // Adds between half and all of spreadPerShot to the recoil. For example, spreadPerShot 10
        // adds 5 to 10 degrees, which Update then decays.
        shotOffset += Random.Range(gun.spreadPerShot / 2, gun.spreadPerShot);
    }
    /// <summary>
    /// Coroutine that refills the current gun's clip from reserve, either one round at a time or
    /// all at once.
    /// </summary>
    IEnumerator Reload()
    {
        Debug.Log("Reloading");
        if (gun.reloadPerBullet)
        {
            int i = 0;
            // Rounds to load are the smaller of the reserve and the free space in the clip. For
            // example, clip size 6 with 2 loaded and 3 in reserve loads 3.
            int bulletsToLoad = GameManager.control.playerData.ammo[GameManager.control.playerData.gun] < gun.ammoPerClip - GameManager.control.playerData.ammoInClip[GameManager.control.playerData.gun] ? GameManager.control.playerData.ammo[GameManager.control.playerData.gun] : gun.ammoPerClip - GameManager.control.playerData.ammoInClip[GameManager.control.playerData.gun];
            if (gun.clipPrefab != null)
            {
                // Spawns one clip object per round before loading starts.
                for (int k = 0; k < bulletsToLoad; k++)
                {
                    GameObject clip = Instantiate(gun.clipPrefab, GameManager.control.environmentLoader.transform, true);
                    clip.transform.position = items[1].position + new Vector3(-0.3f * transform.localScale.x, 0);
                    clip.transform.rotation = arms.transform.rotation * Quaternion.Euler(0, 0, 90);
                    clip.GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(Random.Range(75, 125), Random.Range(25, 75)), ForceMode2D.Force);
                }
            }
            PlaySound(gun.startReloadSound);
            // Each round takes reloadTime and moves one from reserve into the clip. Switching away
            // from the gun stops the loop, and rounds already loaded are kept.
            while (i < bulletsToLoad)
            {
                if (equipped != 1) break;
                yield return new WaitForSeconds(gun.reloadTime);
                PlaySound(gun.reloadSound);
                GameManager.control.playerData.ammoInClip[GameManager.control.playerData.gun]++;
                GameManager.control.playerData.ammo[GameManager.control.playerData.gun]--;
                i++;
            }
            // One more reloadTime wait comes before the end sound, including after an early stop.
            yield return new WaitForSeconds(gun.reloadTime);
            PlaySound(gun.endReloadSound);
        }
        else
        {
            if (gun.clipPrefab != null)
            {
                GameObject clip = Instantiate(gun.clipPrefab, GameManager.control.environmentLoader.transform, true);
                clip.transform.position = items[1].position + new Vector3(-0.3f * transform.localScale.x, 0);
                clip.transform.rotation = arms.transform.rotation * Quaternion.Euler(0, 0, 90);
                clip.GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(Random.Range(75, 125), Random.Range(25, 75)), ForceMode2D.Force);
            }
            PlaySound(gun.reloadSound);
            int bulletsToLoad;
            // With discardBullets, the rounds left in the clip are thrown away: the clip becomes
            // min(reserve, ammoPerClip). Otherwise the clip is topped up. For example, ammoPerClip
            // 12 with 4 loaded and 20 in reserve gives clip 12 and reserve 8 when discarding, or
            // clip 12 and reserve 12 otherwise.
            if (GameManager.control.difficulty.discardBullets)
            bulletsToLoad = GameManager.control.playerData.ammo[GameManager.control.playerData.gun] < gun.ammoPerClip ? GameManager.control.playerData.ammo[GameManager.control.playerData.gun] : gun.ammoPerClip;
            else bulletsToLoad = GameManager.control.playerData.ammo[GameManager.control.playerData.gun] < gun.ammoPerClip - GameManager.control.playerData.ammoInClip[GameManager.control.playerData.gun] ? GameManager.control.playerData.ammo[GameManager.control.playerData.gun] : gun.ammoPerClip - GameManager.control.playerData.ammoInClip[GameManager.control.playerData.gun];
            int i = 0;
            // The wait counts frames estimated from the current deltaTime rather than measuring
            // elapsed time. Leaving the gun ends the loop early, and the transfer below still
            // runs.
            while (i < (gun.reloadTime / Time.deltaTime))
            {
                if (equipped != 1) break;
                yield return new WaitForEndOfFrame();
                i++;
            }
            GameManager.control.playerData.ammoInClip[GameManager.control.playerData.gun] = !GameManager.control.difficulty.discardBullets ? GameManager.control.playerData.ammoInClip[GameManager.control.playerData.gun] + bulletsToLoad : bulletsToLoad;
            GameManager.control.playerData.ammo[GameManager.control.playerData.gun] -= bulletsToLoad;
        }
    }

    /// <summary>
    /// Hides every item and resets the animator, then equips the requested id only if it is owned:
    /// 0 needs the candle, 1 needs a gun index of 0 or more, 2 needs the medkit. Any other id, such
    /// as -1, leaves the hands empty. The laser is always destroyed so the next aim creates one for
    /// the current gun.
    /// </summary>
    void Equip(int id)
    {
        equipped = -1;
        anim.SetInteger("Equipped", -1);
        anim.SetBool("Aiming", false);
        foreach(Transform item in items)
        {
            item.gameObject.SetActive(false);
        }

        if ((id == 0 && GameManager.control.playerData.hasCandle || id == 1 && GameManager.control.playerData.gun > -1 || id == 2 && GameManager.control.playerData.hasMedkit))
        {
            // Refreshes the gun from playerData so a newly picked-up gun takes effect on equip.
            if (GameManager.control.playerData.gun >= 0) gun = GameManager.control.guns[GameManager.control.playerData.gun];
            equipped = id;
            GameManager.gui.UpdateItem(id);
            items[id].gameObject.SetActive(true);

            anim.SetInteger("Equipped", id);
            anim.SetInteger("Gun", GameManager.control.playerData.gun);
        }
        else
        {
            GameManager.gui.UpdateItem(-1);
        }
        if(laser != null) Destroy(laser.gameObject);
    }

    /// <summary>
    /// Swings the bat as a fan of 2-unit rays from 1 unit above the player. Each ray applies its
    /// effects on its own, so one collider can be struck by several rays in one swing.
    /// </summary>
    void Hit()
    {
        anim.SetTrigger("Hit");
        Quaternion q = Quaternion.Euler(0, 0, 90);
        // Each ray uses the angle set at the end of the previous pass, so the first two rays both
        // point straight up. Facing right, the rays step 5 degrees down to -35. Facing left, they
        // go up to 215.
        for (float i = 0f; i > -135f; i -= 5f)
        {
            RaycastHit2D hit = Physics2D.Raycast(transform.position + new Vector3(0, 1, 0), q * Vector2.right, 2f, layerMask);

            if (hit.collider != null)
            {

                PlaySound(hitSound);

                // Any rigidbody hit is pushed with force 100 along the ray before the type checks
                // below.
                if (hit.collider.GetComponent<Rigidbody2D>() != null)
                {
                    hit.collider.GetComponent<Rigidbody2D>().AddForceAtPosition(q * Vector2.right * 100, hit.point);
                }

                
                Debug.DrawLine(transform.position + new Vector3(0, 1, 0), hit.point, Color.green, 1f);
                // Only the first matching type is handled: enemy 1 damage, boss 2, dead boss
                // finished off, enemy bullet sent along the player's up direction at its speed and
                // then destroyed, destroyable 10, and a "Head" tagged collider 7 damage to its
                // parent enemy.
                if (hit.collider.GetComponent<Enemy>() != null)
                {
                    
                    hit.collider.GetComponent<Enemy>().Damage(1);
                }
                else if (hit.collider.GetComponent<Boss>() != null)
                {
                    hit.collider.GetComponent<Boss>().Damage(2);
                }
                else if (hit.collider.GetComponent<DeadBoss>() != null)
                {
                    StartCoroutine(hit.collider.GetComponent<DeadBoss>().Die(true));
                }
                else if (hit.collider.GetComponent<EnemyBullet>())
                {
                    hit.collider.GetComponent<EnemyBullet>().rb.velocity = transform.rotation * Vector2.up * hit.collider.GetComponent<EnemyBullet>().speed;
                    hit.collider.GetComponent<EnemyBullet>().Die();
                }
                else if (hit.collider.GetComponent<Destroyable>() != null)
                {
                    hit.collider.GetComponent<Destroyable>().Damage(10);
                }
                else if (hit.collider.tag == "Head")
                {
                    hit.collider.transform.parent.GetComponent<Enemy>().Damage(7);
                }
            }
            else
            {
                Debug.DrawRay(transform.position + new Vector3(0, 1, 0), q * Vector2.right * 2f, Color.red, 1);
            }
            // The (int) cast turns the facing scale into 1 or -1, which mirrors the sweep when the
            // player faces left.
            q = Quaternion.Euler(0, 0, 90 + i * (int)transform.localScale.x);
        }
    }

    /// <summary>
    /// The first component type found on the collider decides the handling. Items, doors,
    /// interactables, throwables and notes switch to their highlighted sprite at index 1 and are
    /// recorded for "Use".
    /// </summary>
    void OnTriggerEnter2D(Collider2D collision)
    {

        // Disabled items, already used but kept in the scene, are ignored.
        if (collision.GetComponent<Item>() && !collision.GetComponent<Item>().disabled)
        {
            var item = collision.GetComponent<Item>();
            pickups.Add(item);
            item.GetComponent<SpriteRenderer>().sprite = item.sprites[1];
        }
        else if (collision.GetComponent<SoundArea>())
        {
            var sound = collision.GetComponent<SoundArea>();
            
            // Entering a sound area switches the ambient sound through the sound manager and
            // blends to its mixer snapshot over 0.1 s.
            StartCoroutine(SoundManager.sound.UpdateSound(sound.clipIndex));
            sound.snapshot.TransitionTo(0.1f);
        }
        else if (collision.GetComponent<Door>())
        {
            var door = collision.GetComponent<Door>();
            door.GetComponent<SpriteRenderer>().sprite = door.sprites[1];
            openableDoor = door;
        }
        else if (collision.GetComponent<Interactable>())
        {
            var interactable = collision.GetComponent<Interactable>();
            // Interactables with the component disabled are not offered for "Use".
            if (interactable.enabled)
            {
                interactions.Add(interactable);
                interactable.GetComponent<SpriteRenderer>().sprite = interactable.sprites[1];
            }
        }
        else if (collision.GetComponent<Throwable>())
        {
            throwable = collision.GetComponent<Throwable>();
            throwable.GetComponent<SpriteRenderer>().sprite = throwable.sprites[1];
        }
        else if (collision.GetComponent<Note>())
        {
            var note = collision.GetComponent<Note>();
            notes.Add(note);
            note.GetComponent<SpriteRenderer>().sprite = note.sprites[1];
        }
    }

    /// <summary>
    /// Undoes the highlight and forgets the object when the player leaves its trigger. Used items
    /// are skipped, so they keep their used sprite.
    /// </summary>
    void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.GetComponent<Item>() && !collision.GetComponent<Item>().disabled)
        {
            var item = collision.GetComponent<Item>();
            pickups.Remove(item);
            item.GetComponent<SpriteRenderer>().sprite = item.sprites[0];
        }
        else if (collision.GetComponent<Door>())
        {
            var door = collision.GetComponent<Door>();
            door.GetComponent<SpriteRenderer>().sprite = door.sprites[0];
            openableDoor = null;
        }
        else if(collision.GetComponent<Interactable>())
        {
            var interactable = collision.GetComponent<Interactable>();
            interactions.Remove(interactable);
            interactable.GetComponent<SpriteRenderer>().sprite = interactable.sprites[0];
            // Walking away from an NPC ends its dialog, closes the answer buttons and clears the
            // talking flag, which re-enables item switching.
            if(interactable.GetComponent<DialogGenerator>())
            {
                interactable.GetComponent<DialogGenerator>().StopDialog(true);
                GameManager.gui.CloseDialogAnswers();
                GameManager.control.talkingToNpc = false;
            }
        }
        else if (collision.GetComponent<Throwable>())
        {
            // Only the throwable in reach is cleared here, so an object already being carried
            // stays carried.
            throwable = collision.GetComponent<Throwable>();
            throwable.GetComponent<SpriteRenderer>().sprite = throwable.sprites[0];
            throwable = null;
        }
        else if (collision.GetComponent<Note>())
        {
            var note = collision.GetComponent<Note>();
            notes.Remove(note);
            note.GetComponent<SpriteRenderer>().sprite = note.sprites[0];
            // Leaving a note closes it in the GUI as well.
            GameManager.gui.CloseNote();
        }
    }

    /// <summary>
    /// Bumping into a door with relative speed above 0.5 acts like pressing "Use" on it, with the
    /// same messages, Open call and 0.5 s cooldown.
    /// </summary>
    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.GetComponent<Door>() != null && delay < Time.time)
        {
            if (collision.relativeVelocity.magnitude > 0.5)
            {
                var door = collision.collider.GetComponent<Door>();
                if (door.locked && GameManager.control.playerData.keys < 1 && !door.special || door.locked && GameManager.control.playerData.specialKeys < 1 && door.special)
                {
                    GameObject text = Instantiate(textPrefab, door.transform.position + new Vector3(0, 3), door.transform.rotation);
                    text.transform.GetChild(0).GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().text = "It's locked.";
                    text.GetComponentInChildren<Animator>().SetTrigger("Fade Out");
                    Destroy(text, 6f);
                }
                else if (door.disabled)
                {
                    GameObject text = Instantiate(textPrefab, door.transform.position + new Vector3(0, 3), door.transform.rotation);
                    text.transform.GetChild(0).GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().text = "It's blocked from the other side.";
                    text.GetComponentInChildren<Animator>().SetTrigger("Fade Out");
                    Destroy(text, 6f);
                }
                else if (door.requireDeadBoss && GameManager.control.bosses.Count > 0)
                {
                    GameObject text = Instantiate(textPrefab, door.transform.position + new Vector3(0, 3), door.transform.rotation);
                    text.transform.GetChild(0).GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().text = "Kill the boss first.";
                    text.GetComponentInChildren<Animator>().SetTrigger("Fade Out");
                    Destroy(text, 6f);
                }
                door.Open(false);
                delay = Time.time + 0.5f;
            }
        }
        // Fall damage applies to any collision. A vertical relative velocity above 20 deals that
        // value truncated, so 23.7 deals 23.
        if (collision.relativeVelocity.y > 20)
        {
            Damage((int)collision.relativeVelocity.y);
        }
    }
}
