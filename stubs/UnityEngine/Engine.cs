// Stand-in for the Unity engine: the frame loop and the host's side of it, time, input, cursor,
// log, camera and renderer. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// What the engine's player does around the scripts. The host builds a scene, sets the input,
    /// then calls Frame once for each 1/60 s frame; Clear empties the scene for a fresh start.
    /// </summary>
    public static class Engine
    {
        const float FrameTime = 1f / 60f;

        // Input for the next frame, set by the host.
        public static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        public static readonly HashSet<KeyCode> KeysPressed = new HashSet<KeyCode>();
        public static bool MouseHeld, MousePressed;

        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(GameObject target, float due)> destroys = new List<(GameObject, float)>();
        internal static int frame;
        static int fixedSteps;
        static bool running;

        /// <summary>Takes an object out of the scene, as an asset that Instantiate copies into it.</summary>
        public static void KeepAsPrefab(GameObject prefab)
        {
            foreach (Transform t in prefab.transform.Tree()) scene.Remove(t.gameObject);
        }

        public static void Frame()
        {
            frame++;
            running = true;
            SetTime(frame * FrameTime, FrameTime);
            AwakeNew();
            foreach (MonoBehaviour b in Behaviours())
                if (!b.started) { b.started = true; b.Call("Start"); }

            // A fixed step of 0.02 s is due each time fixed time falls behind frame time (6/50 = 5/60).
            while (6 * (fixedSteps + 1) <= 5 * frame)
            {
                fixedSteps++;
                SetTime(fixedSteps * Time.fixedDeltaTime, Time.fixedDeltaTime);
                Send("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
            }
            SetTime(frame * FrameTime, FrameTime);

            Send("Update");
            coroutines.RemoveAll(c => !c.Alive);
            foreach (Coroutine c in coroutines.ToList())
                if (c.Due) c.Advance();
            Send("LateUpdate");

            foreach (var d in destroys.Where(d => d.due <= Time.time).ToList())
            {
                destroys.Remove(d);
                DestroyNow(d.target);
            }
        }

        public static void Clear()
        {
            scene.Clear();
            coroutines.Clear();
            destroys.Clear();
            Physics.Clear();
            frame = fixedSteps = 0;
            running = false;
            SetTime(0f, FrameTime);
            Axes.Clear();
            KeysPressed.Clear();
            MouseHeld = MousePressed = false;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        /// <summary>Awake for active behaviours that have not had it; before the first frame the scene is still being set up.</summary>
        internal static void AwakeNew()
        {
            if (!running) return;
            foreach (MonoBehaviour b in Behaviours())
                if (!b.awoken) { b.awoken = true; b.Call("Awake"); }
        }

        internal static IEnumerable<T> Live<T>() =>
            scene.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<T>());

        static List<MonoBehaviour> Behaviours() => Live<MonoBehaviour>().OrderBy(b => b.order).ToList();

        static void Send(string message)
        {
            foreach (MonoBehaviour b in Behaviours())
                if (b.started && !b.destroyed && b.gameObject.activeInHierarchy) b.Call(message);
        }

        static void SetTime(float time, float delta)
        {
            Time.time = time;
            Time.deltaTime = delta;
        }

        internal static void Destroy(GameObject target, float due) => destroys.Add((target, due));

        static void DestroyNow(GameObject target)
        {
            target.transform.SetParent(null);
            foreach (Transform t in target.transform.Tree())
            {
                scene.Remove(t.gameObject);
                t.gameObject.destroyed = true;
                foreach (Component c in t.gameObject.components) c.destroyed = true;
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime => 0.02f;
    }

    public enum KeyCode { Space, Escape }

    /// <summary>Reads the input that the host set in Engine for this frame.</summary>
    public static class Input
    {
        public static float GetAxis(string axisName) => Engine.Axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
        public static bool GetKeyDown(KeyCode key) => Engine.KeysPressed.Contains(key);
        public static bool GetMouseButton(int button) => button == 0 && Engine.MouseHeld;
        public static bool GetMouseButtonDown(int button) => button == 0 && Engine.MousePressed;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine(message);
    }

    public class Camera : Component
    {
        public float fieldOfView = 60f;
        public float aspect = 16f / 9f;

        public static Camera main => Engine.Live<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

        /// <summary>A ray from the camera through a viewport point (0..1 on each axis).</summary>
        public Ray ViewportPointToRay(Vector3 point)
        {
            float h = MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            var local = new Vector3((2f * point.x - 1f) * h * aspect, (2f * point.y - 1f) * h, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public class Material
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public Material material = new Material();
    }
}
