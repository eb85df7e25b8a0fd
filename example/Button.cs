// A stand-in for Unity UI's Button, written for this project: the scenes' menu buttons.
// A click invokes onClick, as a pointer click on a shown Unity button would.
using UnityEngine;
using UnityEngine.Events;

public class Button : MonoBehaviour
{
    public UnityEvent onClick = new UnityEvent();
}
