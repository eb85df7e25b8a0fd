/*
 * Keeps one sound player alive across scene loads; any later copy destroys itself in Awake.
 * UpdateSound, run as a coroutine, fades the first AudioSource out over fadeTime, switches it to
 * clips[clipIndex] and plays it, then fades it back in.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

public class SoundManager : MonoBehaviour
{
    public static SoundManager sound;
    public AudioMixer mixer;
    public int soundIndex;
    public AudioClip[] clips;
    public float fadeTime = 0.5f;

    private AudioSource audioSource;

    private void Awake()
    {
        // Singleton
        if (sound == null)
        {
            sound = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (sound != this)
        {
            Destroy(gameObject);
            return;
        }

        // The first source is the ambient one, the second is MusicManager's
        audioSource = gameObject.GetComponents<AudioSource>()[0];
    }

    public IEnumerator UpdateSound(int clipIndex)
    {
        // Asking for the index already playing does nothing, so repeated triggers within one area
        // don't restart the fade.
        if (clipIndex == soundIndex) yield break;

        // Set at once so that the footsteps switch with the area
        soundIndex = clipIndex;

        float volume = audioSource.volume;
        for (float time = 0; time < fadeTime; time += Time.deltaTime)
        {
            audioSource.volume = Mathf.Lerp(volume, 0, time / fadeTime);
            yield return null;
        }
        audioSource.volume = 0;

        audioSource.clip = clips[clipIndex];
        audioSource.Play();

        for (float time = 0; time < fadeTime; time += Time.deltaTime)
        {
            // The fade-in always ends at full volume 1, not at the volume the source had before
            // the fade-out.
            audioSource.volume = Mathf.Lerp(0, 1, time / fadeTime);
            yield return null;
        }
        audioSource.volume = 1;
    }
}
