/*
 * Holds a public int id per object and has no behaviour of its own.
 */
using UnityEngine;

public class FootstepSoundOverride : MonoBehaviour
{
    public int id;
}
