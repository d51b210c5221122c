// Stand-in of Unity's audio, animation, camera and asset types. Nothing is rendered or heard:
// an AudioSource that starts playing and Animator.Play print a line (see Host.Print).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>Seconds; placeholder clips last one second.</summary>
        public float length { get; set; } = 1;
    }

    public class AudioSource : Behaviour
    {
        float startedAt = -1;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying => startedAt >= 0 && (loop || Time.unscaledTime - startedAt < (clip?.length ?? 0) / Math.Max(Math.Abs(pitch), 0.01f));
        public void Play()
        {
            startedAt = Time.unscaledTime;
            Host.Print($"audio {name}: {clip?.name ?? "none"}");
        }
        /// <summary>Unity plays it on a temporary object named "One shot audio".</summary>
        public static void PlayClipAtPoint(AudioClip c, Vector3 position) => Host.Print($"audio One shot audio: {c?.name ?? "none"}");
        public void Stop() => startedAt = -1;
    }

    public class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal string stateName;
        public float normalizedTime;
        public float length;
        public int shortNameHash => Animator.StringToHash(stateName ?? "");
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        string state;
        float stateStart;
        public float speed { get; set; } = 1;
        public int layerCount => 1;
        public static int StringToHash(string name)
        {
            unchecked { int h = 17; foreach (char ch in name) h = h * 31 + ch; return h; }
        }
        public void Play(string stateName, int layer = -1, float normalizedTime = 0)
        {
            state = stateName;
            stateStart = Time.time;
            Host.Print($"anim {name} {stateName}");
        }
        /// <summary>
        /// The hash becomes the state name as its decimal text, so shortNameHash afterwards is the
        /// hash of that text, not the number passed in, unlike Unity.
        /// </summary>
        public void Play(int stateHash) => Play(stateHash.ToString());
        public void Stop() => state = null;
        public void SetFloat(string n, float v) => parameters[n] = v;
        public void SetFloat(int id, float v) => parameters[id.ToString()] = v;
        public void SetBool(string n, bool v) => parameters[n] = v;
        public void SetBool(int id, bool v) => parameters[id.ToString()] = v;
        public bool GetBool(string n) => parameters.TryGetValue(n, out var v) && v is bool b && b;
        public void SetLayerWeight(int layer, float weight) { }
        /// <summary>
        /// length is always 1 and normalizedTime is the seconds since Play times speed, never
        /// wrapping; Unity measures normalizedTime in lengths of the playing clip.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) =>
            new AnimatorStateInfo { stateName = state, length = 1, normalizedTime = state == null ? 0 : (Time.time - stateStart) * speed };
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    /// <summary>Linear between its keys, flat outside them.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys { get; set; }
        public AnimationCurve() : this(new Keyframe[0]) { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public float Evaluate(float t)
        {
            if (keys == null || keys.Length == 0) return 0;
            var k = keys.OrderBy(x => x.time).ToArray();
            if (t <= k[0].time) return k[0].value;
            for (int i = 1; i < k.Length; i++)
                if (t <= k[i].time)
                {
                    float span = k[i].time - k[i - 1].time;
                    return span <= 0 ? k[i].value : k[i - 1].value + (k[i].value - k[i - 1].value) * (t - k[i - 1].time) / span;
                }
            return k[k.Length - 1].value;
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main => Host.Objects.Where(g => g.activeInHierarchy && g.CompareTag("MainCamera"))
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
        public static Camera current => main;
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
        /// <summary>
        /// Unlike Unity, reading mesh makes no per-object copy: both names give the same mesh.
        /// </summary>
        public Mesh sharedMesh { get => mesh; set => mesh = value; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Bounds bounds
        {
            get
            {
                if (vertices.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
                var b = new Bounds(vertices[0], Vector3.zero);
                foreach (var v in vertices) b.Encapsulate(v);
                return b;
            }
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }
    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
    }
}
