using UnityEngine;

public static class Rigidbody2DExtensions
{
    // Unity has AddExplosionForce only for 3D bodies
    public static void AddExplosionForce(this Rigidbody2D rb, float explosionForce, Vector2 explosionPosition, float explosionRadius)
    {
        Vector2 direction = (Vector2)rb.transform.position - explosionPosition;
        float distance = direction.magnitude;
        if (distance >= explosionRadius) return;

        // Falls off to nothing at the radius
        rb.AddForce(direction.normalized * explosionForce * (1 - distance / explosionRadius), ForceMode2D.Impulse);
    }
}
