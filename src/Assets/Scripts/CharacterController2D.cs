/*
 * Drives the player's horizontal motion each frame from the Horizontal axis, scaled by speed and
 * the difficulty's multiplier, and halved while Player2D aims if the difficulty asks for it. Only
 * velocity.x is written, so the vertical velocity from physics is kept. Outside crawling,
 * localScale.x is flipped to face the move.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class CharacterController2D : MonoBehaviour
{
    public bool crawling;
    public float speed = 10;

    private Rigidbody2D rb;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    private void Update()
    {
        // While the game is paused, no input is read and the velocity is left as it is.
        if (Time.timeScale == 0) return;

        float horizontal = Input.GetAxis("Horizontal");
        crawling = Input.GetAxis("Vertical") < 0;

        float velocityX = horizontal * speed * GameManager.control.difficulty.playerSpeedMultiplier;
        if (GetComponent<Player2D>().aiming && GameManager.control.difficulty.aimingSlowsPlayer)
            velocityX *= 0.5f;

        Vector2 velocity = rb.velocity;
        velocity.x = velocityX;
        rb.velocity = velocity;

        // Face the way the player moves; Player2D does this itself while crawling
        if (!crawling && horizontal != 0)
        {
            Vector3 localScale = transform.localScale;
            localScale.x = Mathf.Sign(horizontal);
            transform.localScale = localScale;
        }
    }
}
