/*
 * Each frame places this object at the mouse's world position, one unit from the main camera,
 * after scaling the screen coordinates by multiplier.
 */
using UnityEngine;

public class MousePos : MonoBehaviour
{
    public float multiplier;

    private void Start()
    {

    }

    private void Update()
    {
        transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x * multiplier, Input.mousePosition.y * multiplier, 1));
    }
}
