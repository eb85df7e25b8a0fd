/*
 * Controls a door that, when opened, disables its colliders, hides the dark cover, swaps to the
 * open sprite and moves to the background sorting layer; Close turns the colliders back on and
 * restores the closed sprite and foreground layer. Open plays one of three sounds: a refusal when
 * disabled or while a boss is still listed, a locked sound when the player lacks the right key,
 * and an opening sound otherwise. Enemies open it without keys. Doors register with GameManager in
 * Start and write their flags into save data through Save.
 */
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(AudioSource))]
public class Door : MonoBehaviour {
    private AudioSource audioSource;

    /// <summary>
    /// Cover object shown from Awake until the door opens.
    /// </summary>
    public GameObject dark;

    /// <summary>
    /// Index 0 is the closed sprite and index 2 the open one.
    /// </summary>
    public List<Sprite> sprites;

    public bool disabled;
    public bool locked;
    public bool special;
    public bool open;

    /// <summary>
    /// Blocks opening while GameManager still lists any boss.
    /// </summary>
    public bool requireDeadBoss;

    public UnityEvent onOpen;

    /// <summary>
    /// Index 0 plays on opening or closing, 1 when the key check fails, 2 when disabled or blocked
    /// by a boss.
    /// </summary>
    public List<AudioClip> sounds;

    private DoorData data = new DoorData();

    private void Awake() {
        audioSource = GetComponent<AudioSource>();
        dark.SetActive(true);
    }

    private void Start() {
        GameManager.control.doors.Add(this);
    }

    public void Save() {
        data.index = transform.GetSiblingIndex();

        data.disabled = disabled;
        data.locked = locked;
        data.special = special;
        data.open = open;
        data.requireDeadBoss = requireDeadBoss;

        data.name = transform.name;

        GameManager.control.saveData.doors.Add(data);
    }

    public void Open(bool enemy = false) {
        // && binds tighter than ||, so a disabled door refuses regardless of bosses.
        if (disabled || requireDeadBoss && GameManager.control.bosses.Count > 0) {
            audioSource.clip = sounds[2];
            audioSource.pitch = Random.Range(0.9f, 1.1f);
            audioSource.Play();
        }
        else if (enemy) {
            audioSource.clip = sounds[0];
            audioSource.pitch = Random.Range(0.8f, 1.2f);
            audioSource.Play();

            foreach (Collider2D c in GetComponents<Collider2D>()) {
                c.enabled = false;
            }

            dark.SetActive(false);

            GetComponent<SpriteRenderer>().sortingLayerName = "Background";
            GetComponent<SpriteRenderer>().sprite = sprites[2];

            open = true;

            onOpen.Invoke();
        }
        else if (!locked || GameManager.control.playerData.keys > 0 && !special ||
                 GameManager.control.playerData.specialKeys > 0 && special) {
            if (locked) {
                if (special) {
                    GameManager.control.playerData.specialKeys -= 1;
                }
                else {
                    GameManager.control.playerData.keys -= 1;
                }
            }

            audioSource.clip = sounds[0];
            audioSource.pitch = Random.Range(0.8f, 1.2f);
            audioSource.Play();

            foreach (Collider2D c in GetComponents<Collider2D>()) {
                c.enabled = false;
            }

            dark.SetActive(false);

            GetComponent<SpriteRenderer>().sortingLayerName = "Background";
            GetComponent<SpriteRenderer>().sprite = sprites[2];

            open = true;

            onOpen.Invoke();

            // Only an open that spent a key triggers a save.
            if (locked) GameManager.control.Save(false);
        }
        else {
            audioSource.clip = sounds[1];
            audioSource.pitch = Random.Range(0.9f, 1.1f);
            audioSource.Play();
        }
    }

    public void Close() {
        audioSource.clip = sounds[0];
        audioSource.pitch = Random.Range(0.8f, 1.2f);
        audioSource.Play();

        foreach (Collider2D c in GetComponents<Collider2D>()) {
            c.enabled = true;
        }

        dark.SetActive(false);

        GetComponent<SpriteRenderer>().sortingLayerName = "Foreground";
        GetComponent<SpriteRenderer>().sprite = sprites[0];

        open = false;

        onOpen.Invoke();
    }

    public void Enable() {
        disabled = false;
    }

    public void Disable() {
        disabled = true;
    }
}
