/*
 * A serializable set of settings for one gun, edited under the Inspector headers: fire mode, burst
 * and bullet counts, fire rate, clip size and reloading, spread, bullet velocity, and the prefabs
 * and sounds for shots and reloads. It holds no behaviour of its own.
 */
using UnityEngine;

[System.Serializable]
public class Gun
{
    public enum GunType
    {
        Manual,
        Automatic
    }

    [Header("Firing")]
    public GunType type;
    public bool laserSight;
    public int burstAmount = 1;
    public int bulletAmount = 1;
    public float fireRate = 5;
    [Header("Ammo")]
    public int ammoPerClip;
    public float reloadTime;
    public bool reloadPerBullet;
    [Header("Accuracy")]
    public float spread;
    public float spreadPerShot;
    public float bulletVelocity;
    [Header("Prefabs")]
    public GameObject bulletPrefab;
    public GameObject muzzleFlashPrefab;
    public GameObject bulletCasingPrefab;
    public GameObject clipPrefab;
    [Header("Sounds")]
    public AudioClip shotSound;
    public AudioClip noAmmoSound;
    public AudioClip reloadSound;
    public AudioClip startReloadSound;
    public AudioClip endReloadSound;
}
