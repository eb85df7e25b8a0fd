/*
 * Each frame, hides this object and makes it kinematic once it is far from the player, or destroys
 * it in endless mode. It is restored when the player comes back within range.
 */
using UnityEngine;

public class Optimiser : MonoBehaviour
{
    public float distance = 20f;
    public bool useCameraSize = true;

    private bool disabled;

    // Update is called once per frame
    private void Update()
    {
        // Because && binds tighter than ||, the fixed distance applies only when useCameraSize is
        // false. Otherwise the limit is orthographicSize*2+2, so a size of 5 gives 12 units.
        if (Vector3.Distance(transform.position, GameManager.control.player.transform.position) > distance &&
            !useCameraSize || useCameraSize &&
            Vector3.Distance(transform.position, GameManager.control.player.transform.position) >
            Camera.main.orthographicSize * 2 + 2)
        {
            if (GameManager.control.endlessMode)
                Destroy(gameObject);
            else if (!disabled)
            {
                GetComponent<SpriteRenderer>().enabled = false;
                GetComponent<Rigidbody2D>().isKinematic = true;
                // With this flag, the components are switched only on the frame the object crosses
                // the limit, not on every frame.
                disabled = true;
            }
        }
        else
        {
            if (disabled)
            {
                GetComponent<SpriteRenderer>().enabled = true;
                GetComponent<Rigidbody2D>().isKinematic = false;

                disabled = false;
            }
        }
    }
}
