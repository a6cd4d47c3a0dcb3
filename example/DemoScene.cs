using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The host's part of the example: the scene that a Unity scene file would hold, built in code
/// from the game's classes, the typed input fed to the engine stand-in, and what the screen shows.
/// </summary>
public class DemoScene
{
    static readonly string[] Held = { "W", "A", "S", "D", "LMB", "Space", "Esc" };

    public GameObject Ground, Player, Camera, Hand, Checkpoint, Boulder, Wall;
    public Transform GunPivot;

    /// <summary>Clears the engine and builds the scene: metres, y up, the player facing +z.</summary>
    public static DemoScene Build()
    {
        Engine.Clear();
        var scene = new DemoScene();
        scene.Ground = Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(100, 1, 100));

        GameObject player = scene.Player = new GameObject("Player");
        player.transform.position = new Vector3(0, 0.5f, 0);
        player.AddComponent<Rigidbody>().mass = 0.5f;
        player.AddComponent<SphereCollider>().radius = 0.5f;
        player.AddComponent<PlayerController>();
        player.AddComponent<PlayerHealth>();
        DustGun gun = player.AddComponent<DustGun>();
        GunAimer aimer = player.AddComponent<GunAimer>();
        player.AddComponent<SpaceBoundary>();
        scene.GunPivot = Child("GunPivot", player.transform, new Vector3(0.4f, 1f, 0.3f));
        Transform ball = Child("DustBall", scene.GunPivot, new Vector3(0, 0, 0.8f));
        ball.gameObject.AddComponent<Renderer>();
        gun.projectilePrefab = ProjectilePrefab();
        gun.dustBall = ball;
        gun.gunPivot = aimer.gunPivot = scene.GunPivot;

        scene.Camera = new GameObject("Main Camera") { tag = "MainCamera" };
        scene.Camera.AddComponent<Camera>();
        scene.Camera.AddComponent<ThirdPersonCamera>().target = player.transform;

        scene.Hand = new GameObject("Hand");
        scene.Hand.AddComponent<FloatingHand>().target = scene.GunPivot;

        scene.Checkpoint = Box("Checkpoint", new Vector3(0, 0.5f, 5), new Vector3(2, 1, 2));
        scene.Checkpoint.GetComponent<BoxCollider>().isTrigger = true;
        scene.Checkpoint.AddComponent<Checkpoint>();
        scene.Boulder = Box("Boulder", new Vector3(0, 1, -6), new Vector3(2, 2, 2));
        scene.Boulder.tag = "Heavy";
        scene.Wall = Box("Wall", new Vector3(-3.5f, 2, 0), new Vector3(1, 4, 20));
        new GameObject("GameUI").AddComponent<GameUI>();
        return scene;
    }

    static GameObject Box(string name, Vector3 position, Vector3 size)
    {
        var box = new GameObject(name);
        box.transform.position = position;
        box.AddComponent<BoxCollider>().size = size;
        return box;
    }

    static Transform Child(string name, Transform parent, Vector3 localPosition)
    {
        Transform child = new GameObject(name).transform;
        child.SetParent(parent);
        child.localPosition = localPosition;
        return child;
    }

    /// <summary>Kept out of the scene, as a prefab asset; DustGun instantiates it.</summary>
    static DustProjectile ProjectilePrefab()
    {
        var prefab = new GameObject("DustProjectile");
        prefab.AddComponent<Rigidbody>();
        prefab.AddComponent<SphereCollider>().radius = 0.5f;
        DustProjectile projectile = prefab.AddComponent<DustProjectile>();
        Engine.KeepAsPrefab(prefab);
        return projectile;
    }

    /// <summary>Runs one step, "FRAMES [TOKEN ...]"; returns what is wrong with the line, or null.</summary>
    public string Step(string line)
    {
        string[] tokens = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (tokens.Length == 0 || !int.TryParse(tokens[0], out int frames) || frames < 1)
            return $"skipped \"{line}\": a step starts with its number of frames, 1 or more";
        var held = new HashSet<string>();
        float mouseX = 0f, mouseY = 0f;
        foreach (string token in tokens.Skip(1))
        {
            if (Held.Contains(token)) held.Add(token);
            else if (!Axis(token, "MX=", ref mouseX) && !Axis(token, "MY=", ref mouseY))
                return $"skipped \"{line}\": unknown token \"{token}\"; use W A S D LMB Space Esc MX=<number> MY=<number>";
        }

        for (int i = 0; i < frames; i++)
        {
            Engine.Axes["Horizontal"] = (held.Contains("D") ? 1 : 0) - (held.Contains("A") ? 1 : 0);
            Engine.Axes["Vertical"] = (held.Contains("W") ? 1 : 0) - (held.Contains("S") ? 1 : 0);
            Engine.Axes["Mouse X"] = mouseX;
            Engine.Axes["Mouse Y"] = mouseY;
            // The button is held all through the step; it and the keys are pressed on its first frame.
            Engine.MouseHeld = held.Contains("LMB");
            Engine.MousePressed = Engine.MouseHeld && i == 0;
            Engine.KeysPressed.Clear();
            if (i == 0 && held.Contains("Space")) Engine.KeysPressed.Add(KeyCode.Space);
            if (i == 0 && held.Contains("Esc")) Engine.KeysPressed.Add(KeyCode.Escape);
            Engine.Frame();
        }
        return null;
    }

    static bool Axis(string token, string prefix, ref float value) =>
        token.StartsWith(prefix) &&
        float.TryParse(token.Substring(prefix.Length), NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    /// <summary>One line of what the screen shows, read back from the objects that GameUI built.</summary>
    public string Screen()
    {
        Color cross = Image("Crosshair").color;
        IEnumerable<string> texts = Object.FindObjectsByType<TextMeshProUGUI>(FindObjectsSortMode.InstanceID)
            .Select(t => t.text).Where(t => t != "");
        return $"t={F(Time.time)} pos={Player.transform.position} cam={Camera.transform.position} gun={GunPivot.forward} " +
               $"hand={Hand.transform.position} crosshair=({F(cross.r)}, {F(cross.g)}, {F(cross.b)}) " +
               $"flash={F(Image("DamageFlash").color.a)} dark={F(Image("SpaceDarkness").color.a)} " +
               $"fade={F(Image("DeathFade").color.a)} | {string.Join(" | ", texts)}";
    }

    static string F(float value) => value.ToString("F2", CultureInfo.InvariantCulture);

    static Image Image(string name) =>
        Object.FindObjectsByType<Image>(FindObjectsSortMode.InstanceID).First(i => i.name == name);
}
