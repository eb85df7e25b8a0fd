using System.Collections;
using UnityEngine;

public class DeadBoss : MonoBehaviour
{
    public float delay = 1;

    private bool dying = false;

    // Finishes off the body: waits delay seconds, then destroys it.
    // With disableColliders its colliders go off first (so it can't be hit again); without, they stay on until it is gone.
    public IEnumerator Die(bool disableColliders)
    {
        if (dying) yield break;
        dying = true;

        if (disableColliders)
        {
            foreach (Collider2D c in GetComponents<Collider2D>())
            {
                c.enabled = false;
            }
        }

        yield return new WaitForSeconds(delay);

        Destroy(gameObject);
    }
}
