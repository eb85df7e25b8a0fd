/*
 * Tracks health for a breakable scene object and registers it with GameManager.control on start.
 * During a load, objects not flagged as loaded remove themselves instead. Save appends position,
 * rotation, health, id and name to the save data. Lethal damage disables its 2D colliders, fires
 * onDestroy, then optionally destroys the object and spawns a prefab.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(HealthBar))]
public class Destroyable : MonoBehaviour {
    private DestroyableData data = new DestroyableData();

    public bool loaded;
    public bool destroy = true;

    public int health;
    public LayerMask layerMask;

    public GameObject instantiatePrefab;

    public UnityEvent onDestroy;

    public int id;

    private void Start() {
        transform.GetChild(0).gameObject.SetActive(true);
        // While a load is in progress, only objects with loaded set stay.
        if (!loaded && GameManager.control != null && GameManager.control.loading) {
            Destroy(gameObject);
        }
        else GameManager.control.destroyables.Add(this);
    }

    public void Save() {
        data.posX = transform.position.x;
        data.posY = transform.position.y;
        data.posZ = transform.position.z;

        // These store the quaternion's raw x, y, z, w components, not Euler angles.
        data.rotX = transform.rotation.x;
        data.rotY = transform.rotation.y;
        data.rotZ = transform.rotation.z;
        data.rotW = transform.rotation.w;

        data.health = health;

        data.id = id;
        data.name = transform.name;

        // The same data instance is reused, so each call overwrites its fields and adds it to the
        // list again.
        GameManager.control.saveData.destroyables.Add(data);
    }

    public void Damage(int damage) {
        health -= damage;
        if (health <= 0) {
            GetComponent<HealthBar>().healthDisplay = 0;
            foreach (Collider2D c in GetComponents<Collider2D>()) {
                c.enabled = false;
            }

            onDestroy.Invoke();

            if (destroy) Destroy(gameObject);
            if (instantiatePrefab != null) Instantiate(instantiatePrefab, transform.position, Quaternion.identity);
        }
        else {
            // The display is health as a fraction of 100; for example, health 50 gives 0.5.
            GetComponent<HealthBar>().healthDisplay = health * 0.01f;
        }
    }

    public void Explode() {
        foreach (Collider2D c in Physics2D.OverlapCircleAll(transform.position, 20, layerMask)) {
            if (c.GetComponent<Rigidbody2D>() != null) {
                // The force origin sits 2 units left of this object's position.
                c.GetComponent<Rigidbody2D>().AddExplosionForce(1000f, transform.position + new Vector3(-2, 0, 0), 50);
                Debug.Log("Added explosion force to " + c.name);
            }
        }
    }
}
