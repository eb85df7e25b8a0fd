/*
 * A Player-tagged trigger entry or a GoToLevel call starts the GUI fade coroutine on this object,
 * passing the fade time, smoothing, colour and target level.
 */
using UnityEngine;

public class NextLevel : MonoBehaviour
{
    public string level;
    public float fadeTime;
    public float fadeSmoothing;
    public Color fade = Color.black;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            GoToLevel();
        }
    }

    public void GoToLevel()
    {
        StartCoroutine(GameManager.gui.FadeTo(fadeTime, fadeSmoothing, fade, level));
    }
}
