/*
 * Holds a reference to a TextMeshPro text, with no logic here.
 */
using TMPro;
using UnityEngine;

public class SpeechBubble : MonoBehaviour
{
    public TextMeshProUGUI text;
}
