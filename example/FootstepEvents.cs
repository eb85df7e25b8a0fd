// A stand-in for the walk animation's events, written for this project: in Unity the player's walk animation calls
// Player2D.FootStep at each step. While time runs and the body moves along x, this calls it at once, then every step.
using UnityEngine;

public class FootstepEvents : MonoBehaviour
{
    public float stepTime = 0.3f;

    private float untilStep;

    private void Update()
    {
        if (Time.deltaTime == 0) return;
        if (Mathf.Abs(GetComponent<Rigidbody2D>().velocity.x) < 0.01f) untilStep = 0;
        else if ((untilStep -= Time.deltaTime) <= 0)
        {
            untilStep = stepTime;
            GetComponent<Player2D>().FootStep();
        }
    }
}
