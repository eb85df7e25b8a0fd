/*
 * Jitters this object every physics step using Perlin noise scaled by the global screenShake
 * setting. Start gives each axis its own random noise row. FixedUpdate samples those rows along
 * time and adds the result to both position and rotation, with each axis weighted by the two
 * amount vectors.
 */
using UnityEngine;

public class Noise : MonoBehaviour
{
    private Vector3 shakeOffset;
    private Vector3 shake;

    private Vector3 lastShake;

    //Amount of shake
    public Vector3 positionShakeAmount = Vector3.one;
    public Vector3 rotationShakeAmount = Vector3.one;
    // Use this for initialization
    private void Start()
    {
        shakeOffset.x = Random.Range(-100, 100);
        shakeOffset.y = Random.Range(-100, 100);
        shakeOffset.z = Random.Range(-100, 100);
    }

    private void FixedUpdate()
    {
        // Multiplying time by 5 speeds up the noise, and halving its roughly 0 to 1 output leaves
        // about 0 to 0.5 per unit of screenShake.
        shake.x = Mathf.PerlinNoise(Time.time * 5f, shakeOffset.x) / 2 * GameManager.control.screenShake;
        shake.y = Mathf.PerlinNoise(Time.time * 5f, shakeOffset.y) / 2 * GameManager.control.screenShake;
        shake.z = Mathf.PerlinNoise(Time.time * 5f, shakeOffset.z) / 2 * GameManager.control.screenShake;

        Vector3 position = new Vector3(shake.x * positionShakeAmount.x, shake.y * positionShakeAmount.y,
            shake.z * positionShakeAmount.z);
        transform.position += position;

        transform.rotation *= Quaternion.Euler(shake.x * rotationShakeAmount.x, shake.y * rotationShakeAmount.y,
            shake.z * rotationShakeAmount.z);

        lastShake = shake;
    }
}
