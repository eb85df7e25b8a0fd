/*
 * Checks the two reload styles and the hard-difficulty rule against exact ammo counts, using a
 * helper that sets the gun, reserve and clip, equips the gun and presses Reload.
 */
using UnityEngine;
using Xunit;

public class ReloadTests : GameTest
{
    static string Sound => Player.GetComponent<AudioSource>().clip.name;

    static void Reload(int gun, int ammo, int inClip)
    {
        Data.gun = gun;
        Data.ammo[gun] = ammo;
        Data.ammoInClip[gun] = inClip;
        Press("2");
        Press("Reload");
    }

    static void AssertAmmo(int gun, int inClip, int ammo) => Assert.Equal((inClip, ammo), (Data.ammoInClip[gun], Data.ammo[gun]));

    [Fact]
    public void BulletByBullet()
    {
        NewGame();
        // Gun 3 loads one round at a time up to 6: 2 becomes 3 after 25 frames, then 6 with 32
        // left; from 3 with 4 in reserve, it loads 3 and keeps 1.
        Reload(3, 36, 2);
        Assert.Equal("Start Reload", Sound);
        Engine.Frames(25);
        Assert.Equal("Reload", Sound);
        AssertAmmo(3, 3, 35);
        Engine.Frames(100);
        Assert.Equal("End Reload", Sound);
        AssertAmmo(3, 6, 32);
        Reload(3, 4, 3); // fewer in reserve than a clip holds
        Engine.Frames(150);
        AssertAmmo(3, 6, 1);
        AssertNoErrors();
    }

    [Fact]
    public void ByClip()
    {
        NewGame();
        // Gun 0 swaps a whole clip: after 55 frames, 3 + 5 = 8 are loaded and 16 - 5 = 11 are
        // left, and with only 2 in reserve it reaches 5.
        Reload(0, 16, 3);
        Assert.Equal("Reload", Sound);
        Assert.Single(Object.FindObjectsOfType<Rigidbody2D>(), r => r.name == "Clip(Clone)");
        Engine.Frames(40);
        AssertAmmo(0, 3, 16);
        Engine.Frames(15);
        AssertAmmo(0, 8, 11);
        Reload(0, 2, 3); // fewer in reserve than the clip lacks
        Engine.Frames(55);
        AssertAmmo(0, 5, 0);
        AssertNoErrors();
    }

    [Fact]
    public void DiscardBullets()
    {
        // On difficulty 2, the 3 rounds left in the clip are thrown away: 8 come from 16, leaving
        // 8.
        Game.settings.difficulty = 2;
        NewGame();
        Reload(0, 16, 3);
        Engine.Frames(55);
        AssertAmmo(0, 8, 8);
        AssertNoErrors();
    }
}
