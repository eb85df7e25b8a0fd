using UnityEngine;

public class Boss : MonoBehaviour
{
    public bool loaded = false;

    public int id;
    public int health;

    private bool killed = false;
    private BossData data = new BossData();

    private void Start()
    {
        // A boss of the scene is destroyed while a saved game loads, since the saved ones are made again
        if (!loaded && GameManager.control.loading)
            Destroy(gameObject);
        else GameManager.control.bosses.Add(this);
    }

    public void Damage(int damage)
    {
        // Destroy(this) takes effect at the end of the frame, so later hits of the same frame are ignored
        if (killed) return;
        health -= damage;
        if (health <= 0)
        {
            killed = true;
            GameManager.control.bosses.Remove(this);
            GameManager.control.playerData.bossesKilled++;

            // The body stays in its place as a DeadBoss
            gameObject.AddComponent<DeadBoss>();
            Destroy(this);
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
        data.dirX = transform.localScale.x;
        data.name = transform.name;
        GameManager.control.saveData.bosses.Add(data);
    }
}
