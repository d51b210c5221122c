// Stand-in of Unity's UI (UnityEngine.UI), events (UnityEngine.Events) and scene management
// (UnityEngine.SceneManagement). A Text whose text changes prints a `text` line.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public class Text : Graphic
    {
        string _text = "";
        public string text
        {
            get => _text;
            set
            {
                value ??= "";
                if (value == _text) return;
                _text = value;
                Host.Print($"text {name}: {Debug.Flat(value)}");
            }
        }
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1;
        public Type type { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode { Single, Additive }

    /// <summary>LoadScene clears the scene at the end of the frame and runs the builder the host registered under that name.</summary>
    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Host.SceneName };
        /// <summary>
        /// The mode is ignored, so Additive loads as Single does; Unity's Additive keeps the scenes
        /// already open.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Host.HasScene(sceneName)) { Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings"); return; }
            Host.RequestScene(sceneName);
        }
        /// <summary>
        /// Loading by build index only logs an error here and loads nothing, whereas Unity loads
        /// the scene at that index.
        /// </summary>
        public static void LoadScene(int index) => Debug.LogError($"Scene with build index {index} couldn't be loaded");
    }
}
