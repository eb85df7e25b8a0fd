/*
 * Keeps one music object alive across scene loads and plays randomly chosen tracks back to back.
 * Awake keeps the first instance and destroys later copies; Start picks a track when the list
 * isn't empty, and a coroutine waits the clip's length before picking again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MusicManager : MonoBehaviour
{
    public static MusicManager music;
    private AudioSource audioSource;
    public List<AudioClip> tracks = new List<AudioClip>();

    private void Awake()
    {
        // Singleton
        if (music == null)
        {
            music = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (music != this)
        {
            Destroy(gameObject);
            return;
        }

        // Plays through this object's second AudioSource.
        audioSource = gameObject.GetComponents<AudioSource>()[1];
    }

    private void Start()
    {
        if (tracks.Count > 0)
        {
            ChooseSong();
        }
    }

    private void Update()
    {
        
    }

    private void ChooseSong()
    {
        audioSource.clip = tracks[Random.Range(0, tracks.Count)];
        audioSource.Play();
        StartCoroutine(Song());
    }

    IEnumerator Song()
    {
        yield return new WaitForSeconds(audioSource.clip.length);
        ChooseSong();
    }
}
