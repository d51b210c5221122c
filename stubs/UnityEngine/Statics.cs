// Stand-in of Unity's static services: Time, Input, Debug, Random, Application, Screen, Cursor,
// Resources, LayerMask, GUI, Gizmos, and the inspector attributes. Written from Unity's public docs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        static float scaled, unscaled, fixedClock, frameDelta, unscaledDelta;
        static bool inFixed;
        public static float timeScale { get; set; } = 1;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time => inFixed ? fixedClock : scaled;
        public static float fixedTime => fixedClock;
        /// <summary>The fixed step inside FixedUpdate, as in Unity.</summary>
        public static float deltaTime => inFixed ? fixedDeltaTime : frameDelta;
        public static float unscaledDeltaTime => unscaledDelta;
        public static float unscaledTime => unscaled;
        /// <summary>
        /// Sums the host's frame steps like unscaledTime; Unity measures real elapsed time.
        /// </summary>
        public static float realtimeSinceStartup => unscaled;

        internal static void Reset()
        {
            scaled = unscaled = fixedClock = frameDelta = unscaledDelta = 0;
            timeScale = 1; fixedDeltaTime = 0.02f; inFixed = false;
        }
        internal static void BeginFrame(float realStep)
        {
            unscaledDelta = realStep;
            unscaled += realStep;
            frameDelta = realStep * timeScale;
            scaled += frameDelta;
        }
        internal static void BeginFixed() => inFixed = true;
        internal static void EndFixed() { inFixed = false; fixedClock += fixedDeltaTime; }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Asterisk, KeypadMultiply,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, RightShift, LeftControl, RightControl
    }

    public static class Input
    {
        static readonly Dictionary<KeyCode, float> held = new Dictionary<KeyCode, float>();
        static readonly HashSet<KeyCode> queued = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();

        internal static void Reset() { held.Clear(); queued.Clear(); down.Clear(); pressed.Clear(); }
        /// <summary>Pressed at the next frame, held for the given seconds (at least that frame).</summary>
        internal static void Press(KeyCode key, float seconds)
        {
            queued.Add(key);
            held[key] = Time.unscaledTime + Host.FrameTime + seconds;
        }
        internal static void BeginFrame()
        {
            down.Clear();
            foreach (var k in queued) down.Add(k);
            queued.Clear();
            pressed.Clear();
            foreach (var h in held.ToList())
                if (h.Value > Time.unscaledTime + 1e-4f || down.Contains(h.Key)) pressed.Add(h.Key);
                else held.Remove(h.Key);
        }
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => pressed.Contains(key);
    }

    public static class Debug
    {
        public static void Log(object message) => Host.Print($"log {Flat(message)}");
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Host.Print($"warning {Flat(message)}");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Host.Print($"error {Flat(message)}");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void DrawLine(Vector3 a, Vector3 b) => DrawLine(a, b, Color.white);
        /// <summary>
        /// The duration is ignored and the line is only recorded; Unity keeps drawing it for that
        /// duration.
        /// </summary>
        public static void DrawLine(Vector3 a, Vector3 b, Color c, float duration = 0) => Host.DebugLines.Add((a, b, c));
        public static void DrawRay(Vector3 a, Vector3 d, Color c, float duration = 0) => DrawLine(a, a + d, c);
        internal static string Flat(object o) => (o?.ToString() ?? "Null").Replace("\r", "").Replace("\n", "\\n");
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        /// <summary>
        /// Every Gizmos call is empty here; Unity draws these shapes in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawSphere(Vector3 c, float r) { }
        public static void DrawWireSphere(Vector3 c, float r) { }
        public static void DrawWireCube(Vector3 c, Vector3 s) { }
    }

    /// <summary>Seeded, so that a run is the same every time.</summary>
    public static class Random
    {
        static System.Random rng = new System.Random(0);
        public static void InitState(int seed) => rng = new System.Random(seed);
        public static float value => (float)rng.NextDouble();
        /// <summary>min inclusive, max exclusive; with min greater than max a value in (max, min].</summary>
        public static int Range(int min, int max) => min == max ? min : min < max ? rng.Next(min, max) : min - rng.Next(min - max);
        /// <summary>
        /// NextDouble stays below 1, so max itself never comes back; Unity's float Range includes
        /// max.
        /// </summary>
        public static float Range(float min, float max) => min + (max - min) * (float)rng.NextDouble();
        public static Vector3 onUnitSphere
        {
            get
            {
                double z = rng.NextDouble() * 2 - 1, a = rng.NextDouble() * Math.PI * 2, r = Math.Sqrt(1 - z * z);
                return new Vector3((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a)), (float)z);
            }
        }
        public static Vector2 insideUnitCircle
        {
            get
            {
                double a = rng.NextDouble() * Math.PI * 2, r = Math.Sqrt(rng.NextDouble());
                return new Vector2((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a)));
            }
        }
    }

    public static class Application
    {
        internal static bool quitting;
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>The project's Assets folder, as in the editor: Assets under the checkout's root.</summary>
        public static string dataPath => Host.DataRoot + "/Assets";
        public static void ExternalCall(string function, params object[] args) =>
            Host.Print($"external {function} {string.Join(" ", args.Select(Debug.Flat))}".TrimEnd());
    }

    public static class Screen
    {
        public static bool fullScreen { get; set; }
    }

    public enum CursorMode { Auto, ForceSoftware }
    public static class Cursor
    {
        static Texture2D current;
        /// <summary>Prints a `cursor` line when the texture changes.</summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode mode)
        {
            if (texture == current) return;
            current = texture;
            Host.Print($"cursor {(texture == null ? "default" : texture.name)}");
        }
    }

    /// <summary>Loads the files under the checkout's Resources/ folder; null where none is found.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        static Object Load(string path, Type type)
        {
            string key = type.Name + ":" + path;
            if (loaded.TryGetValue(key, out var o)) return o;
            string dir = Path.Combine(Host.DataRoot, "Resources", Path.GetDirectoryName(path) ?? "");
            string file = Directory.Exists(dir)
                ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault()
                : null;
            if (file == null) return null;
            // Only blank AudioClip, Sprite or 2×2 Texture2D objects named after the path are made,
            // and the file's contents are never read; Unity loads the real asset data. Any other
            // requested type gives null here.
            Object asset = type == typeof(AudioClip) ? new AudioClip()
                : type == typeof(Sprite) ? new Sprite()
                : type == typeof(Texture2D) || type == typeof(Texture) ? new Texture2D(2, 2)
                : null;
            if (asset == null) return null;
            asset.name = Path.GetFileName(path);
            return loaded[key] = asset;
        }
    }

    public struct LayerMask
    {
        internal static readonly string[] names = new string[32];
        static LayerMask() { names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI"; }
        public int value;
        public static int NameToLayer(string name) => Array.IndexOf(names, name);
        public static int GetMask(params string[] layers) => layers.Select(NameToLayer).Where(i => i >= 0).Aggregate(0, (m, i) => m | (1 << i));
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public static class GUI
    {
        static readonly HashSet<string> presses = new HashSet<string>();
        internal static void Reset() => presses.Clear();
        internal static void Press(string label) => presses.Add(label);
        internal static void EndFrame() => presses.Clear();
        /// <summary>True in the frame the host pressed a button with this label.</summary>
        public static bool Button(Rect position, string text) => presses.Remove(text);
        public static bool Button(Rect position, string text, GUIStyle style) => Button(position, text);
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyle() { }
        /// <summary>
        /// Copies nothing from other; Unity's copy constructor takes over its settings.
        /// </summary>
        public GUIStyle(GUIStyle other) { }
    }
    public class GUIStyleState { public Color textColor { get; set; } }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class SpaceAttribute : Attribute { public SpaceAttribute(float height = 8) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
    [AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field)] public class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
