/*
 * Holds the in-game UI and sets GameManager.gui to itself in Awake. It switches the live
 * Cinemachine camera by priority, opens and closes the note and dialog-answer panels, shows a
 * single item icon and the load progress. FadeTo, run as a coroutine, fades the screen and then
 * hands the scene change to GameManager.control.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using TMPro;
using UnityEngine;

public class GameGuiManager : MonoBehaviour
{
    [Header("Cameras")]
    public CinemachineVirtualCamera[] cameras;
    [Header("Note")]
    public GameObject note;
    public TextMeshProUGUI noteTitle;
    public TextMeshProUGUI noteBody;
    [Header("Dialog")]
    public GameObject answers;
    public TextMeshProUGUI answersText;
    [Header("Items")]
    public GameObject[] itemIcons;
    [Header("Loading")]
    public GameObject loading;
    public TextMeshProUGUI progressText;
    public SpriteRenderer fadeImage;

    private void Awake()
    {
        GameManager.gui = this;
    }

    public void UpdateCamera(int index)
    {
        // The live virtual camera is the one with the highest priority
        for (int i = 0; i < cameras.Length; i++)
        {
            // The chosen camera gets 11 and the rest get 10, so exactly one camera is highest; an
            // index outside the array leaves every camera at 10.
            cameras[i].Priority = i == index ? 11 : 10;
        }
    }

    public void OpenNote(string title, string body, int id)
    {
        noteTitle.text = title;
        noteBody.text = body;
        note.SetActive(true);
    }

    public void CloseNote()
    {
        note.SetActive(false);
    }

    public void OpenDialogAnswers(List<string> options)
    {
        // Numbered from 1, as the keys 1 to 4 choose them
        List<string> lines = new List<string>();
        for (int i = 0; i < options.Count; i++)
        {
            lines.Add((i + 1) + ". " + options[i]);
        }
        answersText.text = string.Join("\n", lines);
        answers.SetActive(true);
    }

    public void CloseDialogAnswers()
    {
        answers.SetActive(false);
    }

    public void UpdateItem(int id)
    {
        // -1 shows no icon
        for (int i = 0; i < itemIcons.Length; i++)
        {
            itemIcons[i].SetActive(i == id);
        }
    }

    public void UpdateProgress(float progress)
    {
        loading.SetActive(true);
        // Rounds to the nearest whole percent: for example, 0.456 gives 46 and 0.454 gives 45.
        progressText.text = "Loading " + (int)(progress * 100f + 0.5f) + "%";
    }

    public IEnumerator FadeTo(float fadeTime, float fadeSmoothing, Color fade, string level)
    {
        Color start = fadeImage.color;
        start.a = 0;
        fadeImage.color = start;

        float time = 0;
        // When fadeSmoothing is positive, the fade moves in fixed time steps; for example,
        // fadeTime 1 with smoothing 0.25 gives colours at fractions 0, 0.25, 0.5 and 0.75, and the
        // loop then sets the final colour.
        while (time < fadeTime)
        {
            fadeImage.color = Color.Lerp(start, fade, time / fadeTime);
            if (fadeSmoothing > 0)
            {
                yield return new WaitForSeconds(fadeSmoothing);
                time += fadeSmoothing;
            }
            else
            {
                // Step every frame
                yield return null;
                time += Time.deltaTime;
            }
        }
        fadeImage.color = fade;

        // Started on the GameManager, which is kept across scenes, as this GUI is destroyed by the load
        GameManager.control.StartCoroutine(GameManager.control.GoToScene(level, 1));
    }
}
