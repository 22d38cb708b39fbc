// Stand-in for the Unity engine (not the engine itself): time, input, logging, application and
// cursor state, cameras, lights, renderers, the animator and audio.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }
        /// <summary>Scales time and deltaTime; 0 pauses scaled time, WaitForSecondsRealtime goes on.</summary>
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public enum KeyCode
    {
        None, Space,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift,
        Mouse0, Mouse1, Mouse2
    }

    /// <summary>One frame's input, fed by the host.</summary>
    public sealed class FrameInput
    {
        public readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        public Vector2 mouseDelta;
        public float wheel;
        public readonly List<string> clicks = new List<string>();
    }

    public static class Input
    {
        static FrameInput current = new FrameInput(), previous = new FrameInput();

        internal static void Feed(FrameInput frame)
        {
            previous = current;
            current = frame ?? new FrameInput();
        }

        internal static IEnumerable<string> Clicks => current.clicks;

        public static bool GetKey(KeyCode key) => current.keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => current.keys.Contains(key) && !previous.keys.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static Vector2 mouseScrollDelta => new Vector2(0f, current.wheel);

        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Axis(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Axis(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow);
                case "Mouse X": return current.mouseDelta.x;
                case "Mouse Y": return current.mouseDelta.y;
                default: throw new ArgumentException($"Input Axis {axisName} is not setup.");
            }
        }

        /// <summary>
        /// Returns the raw value with no smoothing, unlike Unity, where keyboard axes ramp toward
        /// their target by the axis sensitivity and gravity.
        /// </summary>
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);

        static float Axis(KeyCode plus, KeyCode plus2, KeyCode minus, KeyCode minus2) =>
            (GetKey(plus) || GetKey(plus2) ? 1f : 0f) - (GetKey(minus) || GetKey(minus2) ? 1f : 0f);
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard output, where Unity writes to its log and console window.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>Set by Quit; the host ends its frame loop on it.</summary>
        internal static bool quitRequested { get; set; }
        public static void Quit() => quitRequested = true;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
    }

    /// <summary>Editor drawing: nothing to draw here.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged MainCamera on an active object.</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in Object.FindObjectsOfType<Camera>())
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }
    }

    public enum LightType { Spot, Directional, Point, Area }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float intensity { get; set; } = 1f;
    }

    public class Material
    {
        public Color color { get; set; } = Color.white;
        /// <summary>
        /// Only the color property is reported, whatever the shader, while Unity answers from the
        /// material's shader.
        /// </summary>
        public bool HasProperty(string property) => property == "_Color";
    }

    public class Renderer : Component
    {
        Material instance;
        /// <summary>Reading it gives this renderer a material of its own.</summary>
        public Material material { get => instance ??= new Material(); set => instance = value; }
    }

    public class Texture : Object { }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { }

        /// <summary>Frees the texture's memory; there is none here.</summary>
        public void Release() { }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
    }

    /// <summary>Keeps its parameters; there is no animation to play.</summary>
    public class Animator : Behaviour
    {
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly Dictionary<string, int> triggers = new Dictionary<string, int>();

        public static int StringToHash(string name)
        {
            int h = unchecked((int)2166136261);
            foreach (char c in name) h = unchecked((h ^ c) * 16777619);
            names[h] = name;
            return h;
        }

        static string Name(int id) => names.TryGetValue(id, out var n) ? n : id.ToString();

        /// <summary>
        /// Any name is accepted without a controller, unlike Unity, which warns when its controller
        /// defines no such parameter.
        /// </summary>
        public void SetTrigger(string name)
        {
            triggers[name] = Triggers(name) + 1;
            LastTrigger = name;
        }
        public void SetTrigger(int id) => SetTrigger(Name(id));
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetBool(int id, bool value) => SetBool(Name(id), value);
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetFloat(int id, float value) => SetFloat(Name(id), value);
        public void SetInteger(string name, int value) => parameters[name] = value;
        public void SetInteger(int id, int value) => SetInteger(Name(id), value);

        /// <summary>Host surface: a parameter's last value, or null when never set.</summary>
        public object Parameter(string name) => parameters.TryGetValue(name, out var v) ? v : null;
        /// <summary>Host surface: how many times a trigger was set.</summary>
        public int Triggers(string name) => triggers.TryGetValue(name, out var n) ? n : 0;
        /// <summary>Host surface: the trigger set last, or null when none was.</summary>
        public string LastTrigger { get; private set; }
    }

    /// <summary>A blank placeholder clip: a name and a length, no samples.</summary>
    public class AudioClip : Object
    {
        public float length { get; }
        /// <summary>
        /// Unity's AudioClip has no public constructor and is built with AudioClip.Create; this
        /// constructor exists only in the stub.
        /// </summary>
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    public class AudioSource : Behaviour
    {
        float endTime;
        readonly List<(AudioClip clip, float end)> oneShots = new List<(AudioClip, float)>();

        public AudioClip clip { get; set; }
        public bool loop { get; set; }

        bool playing;
        public bool isPlaying => (playing && (loop || Time.unscaledTime < endTime)) || oneShots.Exists(s => Time.unscaledTime < s.end);

        public void Play()
        {
            playing = true;
            endTime = Time.unscaledTime + (clip != null ? clip.length : 0f);
        }

        public void Stop()
        {
            playing = false;
            oneShots.Clear();
        }

        public void PlayOneShot(AudioClip shot)
        {
            if (shot == null) return;
            oneShots.Add((shot, Time.unscaledTime + shot.length));
            PlayedOneShots.Add(shot.name);
        }

        /// <summary>Host surface: the names of the clips played once, in order.</summary>
        public readonly List<string> PlayedOneShots = new List<string>();
    }
}
