/*
 * An enemy walks toward the player and turns to face it while cooldown is above zero and a player
 * exists, and otherwise stands still. Once damage brings its health to zero or below, it is marked
 * dead and kept in place with no horizontal motion. Start either drops a scene enemy during a load
 * or registers it with GameManager. Save copies the transform, health, dead flag and facing into a
 * reused EnemyData and appends it to the save list that EnvironmentLoader reads back.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class Enemy : MonoBehaviour
{
    public bool loaded = false;

    public int id;
    public int health;
    public bool dead = false;
    public int cooldown;
    public float speed = 2;

    private Rigidbody2D rb;
    private EnemyData data = new EnemyData();

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    private void Start()
    {
        // An enemy of the scene is destroyed while a saved game loads, since the saved ones are made again
        if (!loaded && GameManager.control.loading)
        {
            Destroy(gameObject);
        }
        else
        {
            // A saved enemy keeps its saved health
            if (!loaded) health = (int)(health * GameManager.control.difficulty.enemyHealthMultiplier);
            GameManager.control.enemies.Add(this);
        }
    }

    private void Update()
    {
        Vector2 velocity = rb.velocity;
        if (dead)
        {
            velocity.x = 0;
            rb.velocity = velocity;
            return;
        }

        GameObject player = GameManager.control.player;
        if (cooldown > 0 && player != null)
        {
            // The chase time is counted in frames, not seconds: for example, cooldown 120 lasts
            // two seconds at 60 fps and one second at 120 fps.
            cooldown--;

            // Face the player
            float direction = Mathf.Sign(player.transform.position.x - transform.position.x);
            Vector3 localScale = transform.localScale;
            localScale.x = direction;
            transform.localScale = localScale;

            velocity.x = direction * speed * GameManager.control.difficulty.enemySpeedMultiplier;
        }
        else
        {
            // Nothing to chase: stand still
            velocity.x = 0;
        }
        rb.velocity = velocity;
    }

    public void Damage(int damage)
    {
        if (dead) return;
        health -= damage;
        if (health <= 0)
        {
            // The body stays where it fell
            dead = true;
        }
    }

    public void Save()
    {
        data.posX = transform.position.x;
        data.posY = transform.position.y;
        data.posZ = transform.position.z;
        data.rotX = transform.rotation.x;
        data.rotY = transform.rotation.y;
        data.rotZ = transform.rotation.z;
        data.rotW = transform.rotation.w;
        data.id = id;
        data.health = health;
        data.dead = dead;
        data.dirX = transform.localScale.x;
        data.name = transform.name;
        GameManager.control.saveData.enemies.Add(data);
    }
}
