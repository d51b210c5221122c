// Stand-in only (no such class in Unity): the host hooks that do the Unity player's part.
// The example registers scene builders and layers here, steps frames, presses keys and clicks
// buttons; every event the "screen" and "speakers" show is printed through Print.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>
        /// Every Step advances time by exactly this much, whereas Unity's frame time varies with
        /// how long a frame takes.
        /// </summary>
        public const float FrameTime = 0.02f;
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour target, string method, float due)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<(Object target, float due)> toDestroy = new List<(Object, float)>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<GameObject, Vector3> traced = new Dictionary<GameObject, Vector3>();
        static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
        static int deferDepth;
        static string pendingScene;
        static float nextTrace = 1;
        static bool focused;

        /// <summary>Where printed lines go; standard output unless a test collects them.</summary>
        public static Action<string> Output = Console.WriteLine;
        /// <summary>With --trace: `moved` lines once a simulated second.</summary>
        public static bool Trace;
        public static int FrameCount { get; private set; }
        /// <summary>The debug lines (Debug.DrawLine, DrawRay) drawn in the current frame; nothing shows them.</summary>
        public static readonly List<(Vector3 from, Vector3 to, Color color)> DebugLines = new List<(Vector3, Vector3, Color)>();
        public static string SceneName { get; internal set; } = "";
        /// <summary>The checkout's root (the folder of Simulator.sln), where Resources/, AssetBundles/ and text/ lie.</summary>
        public static string DataRoot { get; set; } = FindRoot();

        static string FindRoot()
        {
            for (var d = new System.IO.DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                if (System.IO.File.Exists(System.IO.Path.Combine(d.FullName, "Simulator.sln"))) return d.FullName;
            return System.IO.Directory.GetCurrentDirectory();
        }

        public static void Print(string line) =>
            Output($"t={Time.unscaledTime.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)} {line}");

        public static void ReportException(Exception ex)
        {
            var frame = ex.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
            Print($"error {ex.GetType().Name}: {ex.Message} {frame}");
        }

        /// <summary>Starts over: no objects, time at zero, the fixed random seed.</summary>
        public static void Reset(int seed = 0)
        {
            foreach (var go in Objects.ToList()) go.destroyed = true;
            Objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); toDestroy.Clear();
            traced.Clear(); pendingAwake.Clear(); DebugLines.Clear(); deferDepth = 0; pendingScene = null; nextTrace = 1;
            FrameCount = 0; SceneName = ""; focused = false;
            Time.Reset(); Input.Reset(); Random.InitState(seed); GUI.Reset(); Physics.Reset();
            AudioListener.pause = false; Application.quitting = false; Caching.CleanCache();
        }

        public static void RegisterScene(string name, Action builder) => scenes[name] = builder;
        public static void RegisterLayer(string name, int index) => LayerMask.names[index] = name;
        public static bool HasScene(string name) => scenes.ContainsKey(name);

        /// <summary>Clears the scene and builds the named one at once; scripts wake after the builder set their fields.</summary>
        public static void LoadSceneNow(string name)
        {
            pendingScene = null;
            // Every root object is destroyed; nothing here keeps objects across the load the way
            // Unity's DontDestroyOnLoad does.
            foreach (var go in Objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
            coroutines.Clear(); invokes.Clear(); toDestroy.Clear(); traced.Clear();
            SceneName = name;
            Print($"scene {name}");
            Build(scenes[name]);
        }

        /// <summary>Runs code that creates objects; their Awake and OnEnable run when it returns.</summary>
        public static void Build(Action builder)
        {
            deferDepth++;
            try { builder(); }
            finally { deferDepth--; }
            // Awake and OnEnable wait for the outermost Build to return, so an Instantiate called
            // inside a scene builder returns objects that have not woken yet, whereas Unity wakes
            // them before Instantiate returns.
            if (deferDepth == 0) WakePending();
        }

        /// <summary>True while a builder or Instantiate creates objects: their first states are not events.</summary>
        internal static bool Building => deferDepth > 0;

        internal static void RequestScene(string name) => pendingScene = name;

        static void WakePending()
        {
            var list = pendingAwake.ToList();
            pendingAwake.Clear();
            foreach (var mb in list) Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            if (!mb.awoken) { mb.awoken = true; Messages.Call(mb, "Awake"); }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Messages.Call(mb, "OnEnable");
        }

        internal static void Register(GameObject go) => Objects.Add(go);

        internal static void ComponentAdded(Component c)
        {
            if (c is not MonoBehaviour mb) return;
            behaviours.Add(mb);
            if (!c.gameObject.activeInHierarchy) return;
            if (deferDepth > 0) pendingAwake.Add(mb);
            else Wake(mb);
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (var t in Subtree(go.transform).ToList())
            {
                foreach (var audio in t.gameObject.components.OfType<AudioSource>())
                    if (!active) audio.Stop();
                    else if (audio.enabled && audio.playOnAwake && audio.clip != null) audio.Play();
                foreach (var mb in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                {
                    if (active)
                    {
                        if (deferDepth > 0) pendingAwake.Add(mb);
                        else Wake(mb);
                    }
                    else
                    {
                        foreach (var co in mb.coroutines) co.stopped = true;
                        if (mb.enabled && mb.awoken) Messages.Call(mb, "OnDisable");
                    }
                }
            }
        }

        static IEnumerable<Transform> Subtree(Transform t)
        {
            yield return t;
            foreach (var c in t.children.ToList())
                if (c.gameObject.activeSelf)
                    foreach (var d in Subtree(c)) yield return d;
        }

        internal static void EnabledChanged(MonoBehaviour mb, bool enabled)
        {
            if (enabled) Wake(mb);
            else if (mb.awoken) Messages.Call(mb, "OnDisable");
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                co.done = true;
                return co;
            }
            owner.coroutines.Add(co);
            coroutines.Add(co);
            co.Advance();
            return co;
        }

        internal static void Invoke(MonoBehaviour target, string method, float delay) => invokes.Add((target, method, Time.time + delay));

        internal static void ScheduleDestroy(Object obj, float delay = 0) => toDestroy.Add((obj, Time.time + delay));

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToList()) DestroyComponent(c);
                go.transform.parent?.children.Remove(go.transform);
                go.destroyed = true;
                Objects.Remove(go);
                traced.Remove(go);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy) Messages.Call(mb, "OnDisable");
                if (mb.awoken) Messages.Call(mb, "OnDestroy");
                foreach (var co in mb.coroutines) co.stopped = true;
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }

        static IEnumerable<MonoBehaviour> Running() =>
            behaviours.ToList().Where(b => !b.destroyed && b.started && b.isActiveAndEnabled);

        static void CallAll(string message)
        {
            foreach (var b in Running())
                if (!b.destroyed && b.isActiveAndEnabled) Messages.Call(b, message);
        }

        /// <summary>One frame of the player loop.</summary>
        public static void Step()
        {
            FrameCount++;
            DebugLines.Clear();
            Time.BeginFrame(FrameTime);
            Input.BeginFrame();

            foreach (var b in behaviours.ToList())
                if (!b.started && b.awoken && !b.destroyed && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Messages.Call(b, "Start");
                }
            if (!focused) { focused = true; Focus(true); }

            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                Time.BeginFixed();
                CallAll("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Time.EndFixed();
            }

            CallAll("Update");
            foreach (var inv in invokes.Where(i => i.due <= Time.time).ToList())
            {
                invokes.Remove(inv);
                if (!inv.target.destroyed) Messages.Call(inv.target, inv.method);
            }
            foreach (var co in coroutines.ToList()) co.Advance();
            coroutines.RemoveAll(c => c.done || c.stopped);
            foreach (var b in behaviours) b.coroutines.RemoveAll(c => c.done || c.stopped);
            CallAll("LateUpdate");
            CallAll("OnGUI");
            GUI.EndFrame();

            foreach (var d in toDestroy.Where(d => d.due <= Time.time).ToList())
            {
                toDestroy.Remove(d);
                DestroyNow(d.target);
            }
            if (Trace && Time.unscaledTime >= nextTrace - 1e-4f)
            {
                nextTrace += 1;
                TraceMoves();
            }
            if (pendingScene != null) LoadSceneNow(pendingScene);
        }

        static void TraceMoves()
        {
            var changed = new HashSet<GameObject>();
            foreach (var go in Objects.Where(g => g.activeInHierarchy).ToList())
            {
                var p = go.transform.position;
                if (traced.TryGetValue(go, out var last) && (last - p).sqrMagnitude > 1e-4f) changed.Add(go);
                traced[go] = p;
            }
            foreach (var go in changed)
                if (go.transform.parent == null || !changed.Contains(go.transform.parent.gameObject))
                {
                    var p = go.transform.position;
                    Print(FormattableString.Invariant($"moved {go.name} {p.x:F2} {p.y:F2} {p.z:F2}"));
                }
        }

        /// <summary>OnApplicationFocus(false) and OnApplicationQuit on every behaviour, as when the player closes.</summary>
        public static void Quit()
        {
            Application.quitting = true;
            // Only OnApplicationQuit is sent; behaviours are not disabled or destroyed afterwards,
            // so OnDisable and OnDestroy do not follow as they do when Unity quits.
            foreach (var b in behaviours.ToList().Where(b => !b.destroyed && b.awoken)) Messages.Call(b, "OnApplicationQuit");
        }

        public static void Focus(bool focus)
        {
            foreach (var b in behaviours.ToList().Where(b => !b.destroyed && b.isActiveAndEnabled)) Messages.Call(b, "OnApplicationFocus", focus);
        }

        public static void PressKey(KeyCode key) => Input.Press(key, 0);
        public static void HoldKey(KeyCode key, float seconds) => Input.Press(key, seconds);
        public static void PressGui(string label) => GUI.Press(label);

        /// <summary>The active object of that name, searched through the whole scene.</summary>
        public static GameObject FindAny(string name) =>
            Objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy) ?? Objects.FirstOrDefault(g => g.name == name);

        public static void Click(string objectName)
        {
            var button = FindAny(objectName)?.GetComponent<UI.Button>();
            if (button == null) { Print($"warning no button {objectName}"); return; }
            if (!button.isActiveAndEnabled || !button.interactable) { Print($"warning button {objectName} is hidden or not interactable"); return; }
            button.onClick.Invoke();
        }

        public static void Message(string objectName, string method, string argument)
        {
            var go = FindAny(objectName);
            if (go == null) { Print($"warning no object {objectName}"); return; }
            go.SendMessage(method, argument);
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly MonoBehaviour owner;
        object waitingOn;
        float resumeAt;
        int resumeFrame;
        internal bool done, stopped;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        bool Ready()
        {
            switch (waitingOn)
            {
                case null: return Host.FrameCount >= resumeFrame;
                case WaitForSeconds _: return Time.time >= resumeAt - 1e-5f;
                case WaitForSecondsRealtime _: return Time.realtimeSinceStartup >= resumeAt - 1e-5f;
                case Coroutine c: return c.done || c.stopped;
                case CustomYieldInstruction y: return !y.keepWaiting;
                case AsyncOperation a: return a.isDone;
                // WaitForEndOfFrame, WaitForFixedUpdate and any other yielded value resume on the
                // next Step, after that frame's Update and Invoke calls, not at the end of the
                // frame or after the next FixedUpdate as in Unity.
                default: return Host.FrameCount >= resumeFrame;
            }
        }

        internal void Advance()
        {
            while (!done && !stopped && Ready())
            {
                if (owner.destroyed) { stopped = true; return; }
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Host.ReportException(ex); done = true; return; }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { done = true; return; }
                    waitingOn = null; resumeFrame = 0;
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); waitingOn = null; resumeFrame = 0; continue; }
                waitingOn = y;
                resumeFrame = Host.FrameCount + 1;
                if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                if (y is WaitForSecondsRealtime r) resumeAt = Time.realtimeSinceStartup + r.seconds;
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Done from the start, so a coroutine waiting on one resumes at the next Step, whereas
        /// Unity's operations can take several frames to finish.
        /// </summary>
        public virtual bool isDone { get; internal set; } = true;
    }
}
