using UnityEngine;

public class EnemyBullet : MonoBehaviour
{
    public Rigidbody2D rb;
    public float speed;
    public int damage = 10;

    private bool dead;

    private void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        rb.velocity = transform.right * speed;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!dead && collision.GetComponent<Player2D>() != null)
        {
            collision.GetComponent<Player2D>().Damage((int)(damage * GameManager.control.difficulty.enemyDamageMultiplier));
            Die();
        }
    }

    public void Die()
    {
        // A dead bullet harms nothing, and is left a moment to be seen flying off
        dead = true;
        Destroy(gameObject, 1f);
    }
}
