// Stand-in for the Unity engine: Time, Input, PlayerPrefs, Resources, Application, SceneManager, Screen,
// Debug, Social and the Android bridge the device id is read through.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;
using StandIn;

namespace UnityEngine
{
    public static class Time
    {
        internal static double t, ut, level;
        internal static float dt, udt;
        internal static int frames;
        public static float deltaTime => dt;
        public static float time => (float)t;
        public static float timeScale { get; set; } = 1;
        public static float timeSinceLevelLoad => (float)level;
    }

    public static class Input
    {
        internal class Frame
        {
            public bool down, held, pointer;
            public Vector3? mouse;
            public Touch[] touches = Array.Empty<Touch>();
            public readonly List<KeyCode> keys = new List<KeyCode>();
            public void Press(Vector3 p, TouchPhase phase, Vector2 delta)
            {
                pointer = held = true; down = phase == TouchPhase.Began; mouse = p;
                touches = new[] { new Touch { ph = phase, pos = p, delta = delta } };
            }
            public void Release(Vector3 p) { pointer = true; mouse = p; touches = new[] { new Touch { ph = TouchPhase.Ended, pos = p } }; }
        }
        static readonly List<Frame> queue = new List<Frame>();
        static Frame now = new Frame();
        static Vector3 mouse;

        // The input of the n-th coming frame (0 = the next Step).
        internal static Frame At(int n) { while (queue.Count <= n) queue.Add(new Frame()); return queue[n]; }
        // The first coming frame after the last one with pointer input.
        internal static int FreePointer()
        {
            int start = 0;
            for (int i = 0; i < queue.Count; i++) if (queue[i].pointer) start = i + 1;
            return start;
        }
        internal static void Next()
        {
            now = queue.Count > 0 ? queue[0] : new Frame();
            if (queue.Count > 0) queue.RemoveAt(0);
            if (now.mouse.HasValue) mouse = now.mouse.Value;
        }
        internal static void Clear() { queue.Clear(); now = new Frame(); mouse = default; }

        public static bool GetKeyDown(KeyCode key) => now.keys.Contains(key);
        /// <summary>
        /// Only button 0 is ever pressed in this stub, so any other button gives false. Unity also
        /// reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && now.held;
        public static bool GetMouseButtonDown(int button) => button == 0 && now.down;
        public static Touch GetTouch(int index) => now.touches[index];
        public static int touchCount => now.touches.Length;
        public static Vector3 mousePosition => mouse;
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> data;
        static bool dirty, hooked;
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        static Dictionary<string, object> Data
        {
            get
            {
                if (data != null) return data;
                data = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var kv in JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath)))
                        data[kv.Key] = kv.Value[0] == "int" ? int.Parse(kv.Value[1], CultureInfo.InvariantCulture)
                            : kv.Value[0] == "float" ? float.Parse(kv.Value[1], CultureInfo.InvariantCulture) : (object)kv.Value[1];
                if (!hooked) { hooked = true; AppDomain.CurrentDomain.ProcessExit += (s, e) => Flush(); }
                return data;
            }
        }
        // Writes the changes out (every Set is kept: the engine flushes each frame, on Save, pause, quit and exit).
        internal static void Flush()
        {
            if (!dirty || data == null) return;
            dirty = false;
            var file = new Dictionary<string, string[]>();
            foreach (var kv in data)
                file[kv.Key] = kv.Value is int i ? new[] { "int", i.ToString(CultureInfo.InvariantCulture) }
                    : kv.Value is float f ? new[] { "float", f.ToString("R", CultureInfo.InvariantCulture) } : new[] { "string", (string)kv.Value };
            string tmp = FilePath + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(file));
            File.Move(tmp, FilePath, true);
        }
        internal static void Unload() { Flush(); data = null; }
        static void Set(string key, object value) { Data[key] = value; dirty = true; }

        public static void DeleteAll() { Data.Clear(); dirty = true; }
        public static void DeleteKey(string key) { if (Data.Remove(key)) dirty = true; }
        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static void Save() { Flush(); }
        public static float GetFloat(string key) => Data.TryGetValue(key, out object v) && v is float f ? f : 0f;
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static int GetInt(string key) => Data.TryGetValue(key, out object v) && v is int i ? i : 0;
        public static void SetInt(string key, int value) { Set(key, value); }
        public static string GetString(string key) => Data.TryGetValue(key, out object v) && v is string s ? s : "";
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
    }

    // Files under <app folder>/Resources; prefabs registered with StandIn.Engine.Prefab.
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var list = new List<T>();
            foreach (var kv in Engine.prefabs)
                if ((kv.Key == path || kv.Key.StartsWith(path.TrimEnd('/') + "/")) && kv.Value is T p) list.Add(p);
            string dir = Path.Combine(Root, path);
            IEnumerable<string> files = Array.Empty<string>();
            if (Directory.Exists(dir)) { var all = Directory.GetFiles(dir, "*", SearchOption.AllDirectories); Array.Sort(all, StringComparer.Ordinal); files = all; }
            else if (FindFile(path) is string one) files = new[] { one };
            foreach (string f in files) if (Make(f, typeof(T)) is T t) list.Add(t);
            return list.ToArray();
        }
        /// <summary>
        /// Unloads nothing, unlike Unity, which frees the asset.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        /// <summary>
        /// The operation is already finished when it is returned, where Unity unloads over later
        /// frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true, progress = 1 };

        static Object Load(string path, Type want)
        {
            if (Engine.prefabs.TryGetValue(path, out GameObject prefab)) return want.IsInstanceOfType(prefab) ? prefab : null;
            string file = FindFile(path);
            return file == null ? null : Make(file, want);
        }
        static string FindFile(string path)
        {
            string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            var files = Directory.GetFiles(dir);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string f in files) if (Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path)) return f;
            return null;
        }
        // The asset a file holds, as the type asked for; null where the file is not of that type.
        static Object Make(string file, Type want)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            Type natural = ext == ".xml" || ext == ".txt" || ext == ".json" || ext == ".bytes" ? typeof(TextAsset)
                : ext == ".png" || ext == ".jpg" ? typeof(Texture) : ext == ".mat" ? typeof(Material)
                : ext == ".wav" || ext == ".ogg" || ext == ".mp3" ? typeof(AudioClip) : ext == ".asset" ? TypeNamed(File.ReadAllText(file).Trim()) : null;
            Type type = natural != null && want.IsAssignableFrom(natural) ? natural
                : natural == typeof(Texture) && (want == typeof(Sprite) || typeof(Texture).IsAssignableFrom(want)) ? want
                : natural == null && want != typeof(Object) && want != typeof(GameObject) && !want.IsAbstract ? want : null;
            if (type == null) return null;
            string key = file + "|" + type.FullName;
            if (loaded.TryGetValue(key, out Object o)) return o;
            o = (Object)Activator.CreateInstance(type, true);
            o.name = Path.GetFileNameWithoutExtension(file);
            if (o is TextAsset ta) ta.content = File.ReadAllText(file);
            return loaded[key] = o;
        }
        static Type TypeNamed(string name)
        {
            if (types.TryGetValue(name, out Type t)) return t;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) if ((t = a.GetType(name)) != null) break;
            return types[name] = t;
        }
        internal static void Clear() { loaded.Clear(); }
    }

    public static class Application
    {
        public static void LoadLevel(int index) { Engine.RequestLoad(index, null); }
        public static AsyncOperation LoadLevelAsync(int index) { var op = new AsyncOperation(); Engine.RequestLoad(index, op); return op; }
        /// <summary>
        /// Always answers true and unloads nothing, where Unity unloads the scene.
        /// </summary>
        public static bool UnloadLevel(int index) => true;
        public static void OpenURL(string url) { Device.Report("open " + url); }
        public static void Quit() { Device.Report("quit"); }
        /// <summary>
        /// Platform and language are fixed here, where Unity reports those of the device it runs
        /// on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        /// <summary>
        /// Starts at 40 here, where Unity starts at -1, the platform's default rate.
        /// </summary>
        public static int targetFrameRate { get; set; } = 40;
        public static string persistentDataPath => Device.DataPath;
    }

    /// <summary>
    /// A fixed 720 by 1280 screen, where Unity gives the real screen size.
    /// </summary>
    public static class Screen { public static int width => 720; public static int height => 1280; }
    public static class QualitySettings { public static int vSyncCount { get; set; } }

    public static class Debug
    {
        static readonly bool on = Environment.GetEnvironmentVariable("GAME_LOG") == "1";
        /// <summary>
        /// Messages are written to standard error only when GAME_LOG is 1, where Unity always logs
        /// them.
        /// </summary>
        public static void Log(object message) { if (on) Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { if (on) Console.Error.WriteLine("Warning: " + message); }
        /// <summary>
        /// Always false here, where Unity answers true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => false;
    }

    // No game-center account on this device: sign-in answers false on a later frame.
    public static class Social
    {
        class LocalUser : SocialPlatforms.ILocalUser
        {
            public string id => "";
            public void Authenticate(Action<bool> callback) { Frames.Later(() => callback(false)); }
        }
        public static SocialPlatforms.ILocalUser localUser { get; } = new LocalUser();
    }

    // The Java bridge as far as the device id goes: Settings$Secure.getString(resolver, "android_id") answers a
    // stable id kept in the player's data folder.
    public class AndroidJavaObject
    {
        internal readonly string path;
        internal AndroidJavaObject(string path) { this.path = path; }
        public T Call<T>(string methodName, params object[] args) => Answer<T>(methodName, args);
        public T GetStatic<T>(string fieldName) => Answer<T>(fieldName, null);
        public T CallStatic<T>(string methodName, params object[] args) => Answer<T>(methodName, args);
        T Answer<T>(string member, object[] args)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(path + "." + member);
            if (path == "android.provider.Settings$Secure" && member == "getString" && args.Length == 2 && (string)args[1] == "android_id")
            {
                string file = Path.Combine(Device.DataPath, "android_id");
                if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
                return (T)(object)File.ReadAllText(file).Trim();
            }
            // Any other call or field answers the type's default value instead of reaching Java as
            // Unity does.
            return default;
        }
    }
    public class AndroidJavaClass : AndroidJavaObject { public AndroidJavaClass(string className) : base(className) { } }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public int buildIndex => Engine.SceneIndex; }
    public enum LoadSceneMode { Single }
    public static class SceneManager
    {
        public static Scene GetActiveScene() => default;
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Application.LoadLevelAsync(sceneBuildIndex);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Application.LoadLevelAsync(sceneBuildIndex);
    }
}
