/*
 * Each frame, shifts every layer's x by the camera's movement since the last frame times a factor
 * taken from the layer's depth, easing toward that target.
 */
using UnityEngine;

public class Parallaxing : MonoBehaviour
{
    public Transform[] layers;
    public float smoothing = 1f;

    private Transform cam;

    private float[] scales;

    private Vector3 previousCamPos;

    private void Awake()
    {
        cam = Camera.main.transform;
    }

    private void Start()
    {
        previousCamPos = cam.position;

        scales = new float[layers.Length];
        // The factor is the negated z, so a layer at z = 5 gets -5, and a camera move of +1 gives
        // a parallax of +5.
        for (var i = 0; i < layers.Length; i++) scales[i] = layers[i].position.z * -1;
    }

    private void Update()
    {
        for (var i = 0; i < layers.Length; i++)
        {
            var parallax = (previousCamPos.x - cam.position.x) * scales[i];
            var targetX = layers[i].position.x + parallax;

            var targetPos = new Vector3(targetX, layers[i].position.y, layers[i].position.z);
            // The Lerp factor is smoothing times deltaTime, so 1 × 0.02 closes 2% of the gap each
            // frame.
            layers[i].position = Vector3.Lerp(layers[i].position, targetPos, smoothing * Time.deltaTime);
        }

        previousCamPos = cam.position;
    }
}
