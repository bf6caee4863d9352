// Stand-in for the engine's player loop and services (Time, Application, Debug, PlayerPrefs,
// SystemInfo, Input, SceneManager, Animator): only what the project's files call. Not Unity's code.
// EngineHost is the host's side: the example and the tests run frames and send messages through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> destroyed = new List<Object>();
        internal static int frame;

        /// <summary>Empties the scene and sets the clocks back to zero.</summary>
        public static void Reset()
        {
            foreach (GameObject root in roots.ToArray()) Object.DestroyNow(root);
            destroyed.Clear();
            behaviours.Clear(); coroutines.Clear();
            Time.time = Time.realtimeSinceStartup = 0;
            Input.touches.Clear();
            Input.mouseButtonDown = false;
        }

        internal static void Add(MonoBehaviour mb)
        {
            behaviours.Add(mb);
            // Awake is sent as soon as the behaviour is added, even on an inactive object, and no
            // OnEnable follows; Unity waits for the object to be active and then sends OnEnable as
            // well.
            mb.Message("Awake");
        }

        static bool Live(MonoBehaviour mb) { return mb && mb.gameObject.activeInHierarchy; }

        /// <summary>One frame: Start for new active behaviours, then Update, then the coroutines, then what was destroyed.</summary>
        public static void Frame(float deltaTime = 0.02f)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            // This advances by the frame's deltaTime, unlike Unity's realtimeSinceStartup, which
            // follows wall-clock time.
            Time.realtimeSinceStartup += deltaTime;
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (Live(mb) && mb.enabled && !mb.started) { mb.started = true; mb.Message("Start"); }
            // Only Start and Update are sent; unlike Unity, there is no FixedUpdate or LateUpdate.
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (Live(mb) && mb.enabled && mb.started) mb.Message("Update");
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!Live(c.owner)) { coroutines.Remove(c); continue; }
                if (c.lastFrame == frame || (c.routine.Current is WWW w && !w.isDone)) continue;
                Step(c);
            }
            foreach (Object o in destroyed.ToArray()) Object.DestroyNow(o);
            destroyed.Clear();
        }

        /// <summary>Sends an engine message such as OnApplicationPause(true) or OnApplicationQuit to every behaviour.</summary>
        public static void SendMessage(string method, params object[] args)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray()) if (mb) mb.Message(method, args);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            c.lastFrame = frame;
            try
            {
                if (!c.routine.MoveNext()) coroutines.Remove(c);
            }
            catch (Exception e)
            {
                coroutines.Remove(c);
                Debug.LogError(e.ToString());
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeSinceLevelLoad { get { return time; } }
    }

    public enum RuntimePlatform { WindowsEditor, OSXEditor, LinuxEditor, LinuxPlayer, Android, IPhonePlayer }

    public static class Application
    {
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static string version = "1.0";
        public static string identifier = "com.example.game";
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "game-data");
        public static SystemLanguage systemLanguage = SystemLanguage.English;
        /// <summary>The URLs opened, in order, so a reader can see them.</summary>
        public static readonly List<string> openedUrls = new List<string>();
        /// <summary>
        /// The URL is recorded and logged but never opened, where Unity hands it to the system's
        /// handler.
        /// </summary>
        public static void OpenURL(string url)
        {
            lock (openedUrls) openedUrls.Add(url);
            Debug.Log("OpenURL " + url);
        }
    }

    public enum SystemLanguage { English }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine(message); }
    }

    /// <summary>Keeps its keys in a file under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }
        static Dictionary<string, string> values;
        static string loadedFrom;

        static Dictionary<string, string> Values()
        {
            if (values == null || loadedFrom != FilePath)
            {
                loadedFrom = FilePath;
                values = File.Exists(FilePath)
                    ? File.ReadAllLines(FilePath).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1])
                    : new Dictionary<string, string>();
            }
            return values;
        }
        public static bool HasKey(string key) { return Values().ContainsKey(key); }
        public static string GetString(string key) { return Values().TryGetValue(key, out string v) ? v : ""; }
        /// <summary>
        /// Changes stay in memory until Save is called; unlike Unity, nothing writes them when the
        /// application quits.
        /// </summary>
        public static void SetString(string key, string value) { Values()[key] = value; }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values().Select(p => p.Key + "\t" + p.Value));
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// A new value is made each run, whereas Unity keeps one identifier per device.
        /// </summary>
        public static string deviceUniqueIdentifier = Guid.NewGuid().ToString("N");
        public static string deviceModel = "Desktop";
        public static string operatingSystem = Environment.OSVersion.ToString();
        public static Rendering.GraphicsDeviceType graphicsDeviceType = Rendering.GraphicsDeviceType.Vulkan;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }
    public struct LocationInfo { public float latitude, longitude, horizontalAccuracy; }
    /// <summary>The location service: off unless the host turns it on; it runs at once with the reading the host gives.</summary>
    public class LocationService
    {
        public bool isEnabledByUser;
        public LocationServiceStatus status { get; private set; }
        public LocationInfo lastData;
        public void Start() { if (isEnabledByUser) status = LocationServiceStatus.Running; }
        public void Stop() { status = LocationServiceStatus.Stopped; }
    }

    /// <summary>Touches and the mouse button are what the host sets for the next frames.</summary>
    public static class Input
    {
        public static readonly List<Touch> touches = new List<Touch>();
        public static bool mouseButtonDown;
        public static readonly LocationService location = new LocationService();
        public static int touchCount { get { return touches.Count; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        /// <summary>
        /// The button number is ignored, and the flag stays true until the host clears it, unlike
        /// Unity, which reports a press only in the frame it happened.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return mouseButtonDown; }
    }

    public class Animator : Behaviour
    {
        /// <summary>A stable hash of the name (FNV-1a).</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char ch in name) h = (h ^ ch) * 16777619;
            return (int)h;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { OpenGLES2, OpenGLES3, Metal, Vulkan }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name; }
    public static class SceneManager
    {
        public static string activeSceneName = "Main";
        public static Scene GetActiveScene() { return new Scene { name = activeSceneName }; }
    }
}
