// Stand-in for the Unity engine: input held by the host, Debug, Application, Cursor, Screen, PlayerPrefs,
// scenes, events and the attributes the scripts use.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Space, Escape, Return, LeftShift, RightShift, LeftControl,
        UpArrow, DownArrow, LeftArrow, RightArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    }

    public static class Input
    {
        static readonly Dictionary<KeyCode, int> keys = new Dictionary<KeyCode, int>();
        static readonly Dictionary<int, int> buttons = new Dictionary<int, int>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        /// <summary>Host side: holds (true) or releases (false) a key.</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            if (!held) keys.Remove(key);
            else if (!keys.ContainsKey(key)) keys[key] = 0;
        }

        /// <summary>Host side: holds or releases a mouse button.</summary>
        public static void SetMouseButton(int button, bool held)
        {
            if (!held) buttons.Remove(button);
            else if (!buttons.ContainsKey(button)) buttons[button] = 0;
        }

        /// <summary>Host side: the value GetAxis gives for that axis.</summary>
        public static void SetAxis(string axis, float value) => axes[axis] = value;

        public static bool GetKey(KeyCode key) => keys.ContainsKey(key);
        public static bool GetKeyDown(KeyCode key) => keys.TryGetValue(key, out int f) && f == Time.frameCount;
        public static bool GetMouseButton(int button) => buttons.ContainsKey(button);
        public static bool GetMouseButtonDown(int button) => buttons.TryGetValue(button, out int f) && f == Time.frameCount;
        /// <summary>
        /// An axis name that was never set gives 0 in this stub, unlike Unity, which throws an
        /// ArgumentException for an axis missing from the Input Manager; a set value is also
        /// returned as is, with none of Unity's smoothing or sensitivity.
        /// </summary>
        public static float GetAxis(string axis) => axes.TryGetValue(axis, out float v) ? v : 0f;

        internal static void BeginFrame()
        {
            foreach (var k in new List<KeyCode>(keys.Keys)) if (keys[k] == 0) keys[k] = Time.frameCount;
            foreach (var b in new List<int>(buttons.Keys)) if (buttons[b] == 0) buttons[b] = Time.frameCount;
        }

        internal static void Clear()
        {
            keys.Clear();
            buttons.Clear();
            axes.Clear();
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.Error.WriteLine("Exception: " + e);
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
        /// <summary>
        /// Always true in this stub; in Unity it is false in edit mode.
        /// </summary>
        public static bool isPlaying => true;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
        public static FullScreenMode fullScreenMode = FullScreenMode.FullScreenWindow;
        /// <summary>
        /// Fixed at 1920 x 1080 in this stub, whatever SetResolution was given; Unity reports the
        /// monitor's actual resolution.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };

        /// <summary>
        /// The new size shows in width and height at once here; in Unity the switch only happens
        /// once the current frame is finished.
        /// </summary>
        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            width = w;
            height = h;
            fullScreenMode = mode;
        }
    }

    /// <summary>Keeps its values in PlayerPrefs.txt in the working folder: read at first use, written by Save.</summary>
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.txt";
        static Dictionary<string, int> values;

        static Dictionary<string, int> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, int>();
                if (File.Exists(FileName))
                    foreach (var line in File.ReadAllLines(FileName))
                    {
                        int eq = line.LastIndexOf('=');
                        if (eq > 0 && int.TryParse(line.Substring(eq + 1), out int v)) values[line.Substring(0, eq)] = v;
                    }
                return values;
            }
        }

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out int v) ? v : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void DeleteAll() => Values.Clear();

        /// <summary>
        /// Values reach the file only through this call in this stub; Unity also saves PlayerPrefs
        /// on its own when the application quits.
        /// </summary>
        public static void Save()
        {
            var lines = new List<string>();
            foreach (var pair in Values) lines.Add(pair.Key + "=" + pair.Value);
            File.WriteAllLines(FileName, lines);
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName;
        public string menuName;
        public int order;
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToArray()) l(arg0); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly List<Action> builders = new List<Action>();
        static int active;

        /// <summary>Host side: registers the builder of the next build index.</summary>
        public static int AddScene(Action build)
        {
            builders.Add(build);
            return builders.Count - 1;
        }

        /// <summary>At the end of the frame every object is destroyed and the scene is built again.</summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.pendingScene = sceneBuildIndex;

        public static Scene GetActiveScene() => new Scene { buildIndex = active };

        internal static void Build(int index)
        {
            active = index;
            builders[index]();
        }

        internal static void Clear()
        {
            builders.Clear();
            active = 0;
        }
    }
}
