/*
 * Spawns a bar sprite offset above this object on wake and parents it here, then each frame sets
 * the sprite's width from healthDisplay.
 */
using UnityEngine;

public class HealthBar : MonoBehaviour
{
    public float healthDisplay;
    private SpriteRenderer sprite;
    public GameObject healthPrefab;
    private GameObject health;
    public float sizeMultiplier = 1;
    public Vector3 offset = new Vector3(0, 2, 0); // 2 up

    private void Awake()
    {
        health = Instantiate(healthPrefab, transform.position + offset, new Quaternion(0, 0, 0, 0));
        sprite = health.GetComponent<SpriteRenderer>();
        health.transform.SetParent(transform);
    }

    private void Update()
    {
        Vector2 size = sprite.size;
        // Example: healthDisplay 50 with sizeMultiplier 0.02 gives width 1.
        size.x = healthDisplay * sizeMultiplier;
        sprite.size = size;
    }
}
