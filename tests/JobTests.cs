/*
 * Exercises the game's jobs end to end: each JobTests instance builds its own DemoScene, sends
 * Console output into a StringWriter so logged lines can be checked, then feeds step strings to
 * the scene and asserts on positions, health, components and the screen line the scene returns.
 * xUnit creates a new instance for each fact, so scene and log start fresh every test, and the
 * assembly attribute keeps facts from running at once over the engine's static state.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The engine's scene is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The jobs of the game, each in a fresh example scene driven by typed steps as a player would.</summary>
public class JobTests
{
    readonly DemoScene scene = DemoScene.Build();
    readonly StringWriter log = new StringWriter();

    /// <summary>
    /// Console.SetOut swaps the process-wide writer, so log collects only what this test's scene
    /// prints after construction.
    /// </summary>
    public JobTests() => Console.SetOut(log);

    PlayerHealth Health => scene.Player.GetComponent<PlayerHealth>();
    PlayerController Controller => scene.Player.GetComponent<PlayerController>();
    DustGun Gun => scene.Player.GetComponent<DustGun>();
    Vector3 PlayerPosition => scene.Player.transform.position;
    /// <summary>
    /// Sorting by InstanceID keeps the order repeatable, and the HUD test relies on that order to
    /// tell the health fill from the dust fill.
    /// </summary>
    static T[] All<T>() where T : Object => Object.FindObjectsByType<T>(FindObjectsSortMode.InstanceID);

    /// <summary>Runs the steps and returns the screen line after the last.</summary>
    string Run(params string[] steps)
    {
        // Step returns null for a step it accepts, so a step it does not accept fails the test
        // right there, before any later assertion runs.
        foreach (string step in steps) Assert.Null(scene.Step(step));
        return scene.Screen();
    }

    /// <summary>
    /// Records the projectile passed by an OnDustHit message, so a test can tell which object was
    /// told of a hit; the field stays null when no message arrived.
    /// </summary>
    class Receiver : MonoBehaviour
    {
        public DustProjectile hit;
        void OnDustHit(DustProjectile projectile) => hit = projectile;
    }

    [Fact]
    public void WalkFollowsTheCameraAndJumpOnlyFromTheGround()
    {
        Run("1", "15 MX=3", "60 W");   // the camera turns a quarter, so W walks along +x
        Assert.InRange(PlayerPosition.x, 4.5f, 6f);
        Assert.InRange(PlayerPosition.z, -0.05f, 0.05f);
        Assert.InRange(Controller.Velocity.magnitude, 5.9f, 6.01f);
        Assert.Equal(90.0, scene.Player.transform.eulerAngles.y, 0.1);

        Run("1 Space", "10");
        Assert.True(PlayerPosition.y > 0.7f);

        // Pressed in the air, the jump is dropped, not kept for the landing.
        scene.Player.transform.position = new Vector3(0, 3, 0);
        Run("1 Space", "60");
        // Coming to rest at 0.5, the height of a player standing on the ground, shows that the
        // jump pressed in the air never fired.
        Assert.InRange(PlayerPosition.y, 0.49f, 0.51f);
    }

    [Fact]
    public void DustUnderTheCrosshairChargesTheBallAndHeavyDoesNot()
    {
        string screen = Run("1", "10 MX=9", "60 LMB");   // turned to the Heavy boulder
        Assert.Contains("crosshair=(1.00, 0.00, 0.00)", screen);
        Assert.Contains("Ком: 0% | Слишком тяжёлое", screen);
        // The Heavy boulder gives no charge, so the ball is never shown.
        Assert.False(Gun.dustBall.gameObject.activeSelf);

        screen = Run("1", "10 MX=9", "90 LMB");   // back to the ground
        Assert.Contains("crosshair=(0.00, 1.00, 0.00)", screen);
        Assert.Contains("Ком: 50%", screen);
        Assert.True(Gun.dustBall.gameObject.activeSelf);
        Assert.Equal(1.05, Gun.dustBall.localScale.x, 0.001);

        Assert.Contains("crosshair=(1.00, 1.00, 1.00)", Run("10 MY=10 LMB"));   // the sky
    }

    [Fact]
    public void ReleaseFiresTheBallAndRecoilPushesThePlayerBack()
    {
        // A single frame of holding, then release: no projectile, no recoil and nothing logged.
        Run("1", "6 LMB", "1");   // a ball under minFireSize is dropped
        Assert.Empty(All<DustProjectile>());
        Assert.True(Controller.Velocity.magnitude < 0.01f);
        Assert.Equal("", log.ToString());

        Run("90 LMB", "1");
        Assert.Contains("Выстрел: размер 0.50, отдача 6.0 м/с", log.ToString());
        DustProjectile shot = Assert.Single(All<DustProjectile>());
        Assert.Equal(1.05, shot.transform.localScale.x, 0.001);
        Assert.True(shot.GetComponent<Rigidbody>().linearVelocity.z > 25f);
        Assert.InRange(Controller.Velocity.z, -12f, -11f);   // 6 / 0.5 kg, the other way
    }

    [Fact]
    public void HoldingTooLongWarnsThenHurtsThenKills()
    {
        string screen = Run("1", "240 LMB");
        Assert.Contains("Ком нестабилен! Отпусти!", screen);
        Assert.Equal(100f, Health.Health);
        // The warning also tints the ball itself, seen here as its green falling below 0.8.
        Assert.True(Gun.dustBall.GetComponent<Renderer>().material.color.g < 0.8f);

        Run("120 LMB");   // a second past holdSafeTime: 5 + 5 t over it
        Assert.InRange(Health.Health, 92f, 93f);
        Run("300 LMB");
        Assert.True(Health.IsDead);
        Assert.Equal("Скафандр перегружен", Health.DeathMessage);
    }

    [Fact]
    public void ProjectilePassesTheShooterAndTellsWhatItHits()
    {
        Receiver ground = scene.Ground.AddComponent<Receiver>(), player = scene.Player.AddComponent<Receiver>();
        Run("1", "10 MY=-10", "60 LMB", "1");   // fired straight down from beside the player
        DustProjectile shot = Assert.Single(All<DustProjectile>());
        Run("30");
        Assert.Same(shot, ground.hit);
        Assert.Null(player.hit);
        // The projectile is expected to be destroyed by its hit on the ground.
        Assert.True(shot == null);
    }

    [Fact]
    public void UntouchedProjectileIsGoneAfterItsLifeTime()
    {
        Run("1", "60 LMB", "10 MY=10 LMB", "1");   // charged on the ground, fired at the sky
        DustProjectile shot = Assert.Single(All<DustProjectile>());
        Run("350");
        // Together with the check after 15 more frames, this bounds the projectile's lifetime
        // between the two runs.
        Assert.False(shot == null);
        Run("15");
        Assert.True(shot == null);
    }

    [Fact]
    public void BarrelTurnsToTheFireDirection()
    {
        Transform pivot = scene.GunPivot;
        Run("1", "10 MX=4.5", "30");
        Assert.True(Vector3.Dot(pivot.forward, Gun.GetFireDirection(pivot.position)) > 0.999f);

        scene.Player.GetComponent<GunAimer>().turnSpeed = 0f;   // snaps
        Run("1 MX=20");
        Assert.True(Vector3.Dot(pivot.forward, Gun.GetFireDirection(pivot.position)) > 0.99999f);
    }

    [Fact]
    public void HandFollowsSmoothlyAndJumpsFromFarAway()
    {
        Transform hand = scene.Hand.transform;
        Run("1");
        Assert.True(Vector3.Distance(hand.position, scene.GunPivot.position) > 1f);
        Run("60");
        Assert.True(Vector3.Distance(hand.position, scene.GunPivot.position) < 0.04f);

        hand.position = new Vector3(20, 0, 0);
        // From 20 m away the hand lands on the pivot within one frame instead of easing in.
        Run("1");
        Assert.True(Vector3.Distance(hand.position, scene.GunPivot.position) < 0.031f);
    }

    [Fact]
    public void CameraTurnsWithTheMouseAndKeepsOutOfWalls()
    {
        Transform cam = scene.Camera.transform;
        // Arm length is measured from a point 1.5 above the player's position.
        float Arm() => Vector3.Distance(cam.position, PlayerPosition + new Vector3(0, 1.5f, 0));

        Run("1", "1 MX=45");   // a quarter turn in one frame puts the wall behind the player
        float pulledIn = Arm();
        Assert.InRange(pulledIn, 2.7f, 2.9f);
        Run("1 MX=-45");
        Assert.InRange(Arm(), pulledIn, 4.9f);   // eases back out
        Run("30");
        // After 30 more frames the arm is fully back out at about 5.05.
        Assert.Equal(5.05, Arm(), 0.01);

        // The player's own colliders are no obstacle.
        Transform backpack = new GameObject("Backpack").transform;
        backpack.SetParent(scene.Player.transform);
        backpack.localPosition = new Vector3(0.3f, 2f, -2f);
        // The child box lies between player and camera; an unchanged arm length shows the camera
        // ignores it.
        backpack.gameObject.AddComponent<BoxCollider>();
        Run("5");
        Assert.Equal(5.05, Arm(), 0.01);

        Run("10 MY=-10");
        // Ten frames of strong downward mouse stop at a pitch of 85 degrees, so pitch is clamped
        // there.
        Assert.Equal(85.0, cam.eulerAngles.x, 0.1);
        Run("1 Esc", "10 MX=5");
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        // With the cursor unlocked, mouse movement leaves the yaw at 0.
        Assert.Equal(0.0, cam.eulerAngles.y, 0.1);
        Run("1 LMB");
        // A click locks the cursor again.
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void RecoilIntoAWallHurtsLandingDoesNotAndHitsCoolDown()
    {
        Run("1", "15 MX=3", "90 LMB", "1", "60");   // fired along +x: thrown into the wall
        Assert.InRange(Health.Health, 70f, 85f);

        void Throw(Vector3 from, Vector3 impulse)
        {
            scene.Player.transform.position = from;
            Controller.ApplyRecoil(impulse);
            Run("10");
        }
        float before = Health.Health;
        Throw(new Vector3(0, 2, 0), new Vector3(0, -6, 0));   // 12 m/s onto the ground costs nothing
        Assert.Equal(before, Health.Health);
        Vector3 nearWall = new Vector3(-1.5f, 0.5f, 0f), intoWall = new Vector3(-6f, 0f, 0f);
        Throw(nearWall, intoWall);   // (12 - 8) x 6 = 24
        Assert.Equal(before - 24f, Health.Health, 0.01);
        Throw(nearWall, intoWall);   // within impactCooldown
        Assert.Equal(before - 24f, Health.Health, 0.01);
        // These 20 frames wait out impactCooldown, so the third throw hurts again.
        Run("20");
        Throw(nearWall, intoWall);
        Assert.Equal(before - 48f, Health.Health, 0.01);
    }

    [Fact]
    public void DeathStopsTheBodyShowsTheReasonAndRespawns()
    {
        Run("1", "20 W");
        Health.Kill("Тест");
        Health.Kill("Второй");   // the same frame: no second death
        Health.TakeDamage(30f);   // nothing while dead
        Vector3 deathSpot = PlayerPosition;

        string screen = Run("31 W");   // GameUI shows the fade of the frame before
        Assert.Equal(deathSpot, PlayerPosition);
        // Health already reads 100 while the player is still dead.
        Assert.Equal(100f, Health.Health);
        Assert.EndsWith("fade=1.00 | Здоровье: 100 | Ком: 0% | Тест", screen);
        Run("70");
        Assert.True(Health.IsDead);
        Run("5");
        Assert.False(Health.IsDead);
        // With no checkpoint reached, the respawn is at the start point.
        Assert.True(Vector3.Distance(PlayerPosition, new Vector3(0, 0.5f, 0)) < 0.01f);
        Assert.Contains("fade=0.00", Run("36"));
    }

    [Fact]
    public void CheckpointSavesTheRespawnPointAndHeals()
    {
        Run("1");
        Health.TakeDamage(30f);
        Run("40 W", "30");
        Assert.Equal(100f, Health.Health);
        Run("60 S", "80 W");   // out and in again: logged once
        Assert.Single(Regex.Matches(log.ToString(), "Чекпоинт сохранён: Checkpoint"));

        Health.Kill("Тест");
        Run("150");
        // After the checkpoint, the respawn moves to the checkpoint's position.
        Assert.True(Vector3.Distance(PlayerPosition, new Vector3(0, 0.5f, 5)) < 0.01f);
    }

    [Fact]
    public void AboveTheWarningHeightTheScreenDarkensAndAtTheEdgeThePlayerDies()
    {
        string screen = Run("1", "10 MY=-10", "180 LMB", "1", "60");   // a full ball fired down
        Assert.True(PlayerPosition.y > 20f);
        // The darkening lies between 0.10 and 0.79, and the warning text ends the screen line.
        Assert.Matches(@"dark=0\.[1-7]\d .* \| Связь с Землёй нестабильна!$", screen);
        Run("60");
        Assert.True(Health.IsDead);
        Assert.Equal("Связь потеряна", Health.DeathMessage);
        float deathHeight = PlayerPosition.y;
        Run("30");
        Assert.Equal(deathHeight, PlayerPosition.y);   // the body stops where it died
    }

    [Fact]
    public void HudShowsHealthChargeAndTheDamageFlash()
    {
        Run("1");
        Health.TakeDamage(40f);
        Assert.Contains("flash=0.58 dark=0.00 fade=0.00 | Здоровье: 60 | Ком: 0%", Run("1"));
        Run("90 LMB");

        Image[] fills = All<Image>().Where(i => i.name == "Fill").ToArray();   // health, then dust
        // Each fill's anchorMax.x is its fraction: health 60 of 100 gives 0.6, and the
        // half-charged ball gives 0.5.
        Assert.Equal(0.6, fills[0].rectTransform.anchorMax.x, 0.001);
        Assert.Equal(0.5, fills[1].rectTransform.anchorMax.x, 0.001);
        GameUI ui = Object.FindAnyObjectByType<GameUI>();
        // The health fill's colour blends from healthLowColor to healthFullColor by the same 0.6.
        Assert.Equal(Color.Lerp(ui.healthLowColor, ui.healthFullColor, 0.6f).g, fills[0].color.g, 0.001);
    }
}
