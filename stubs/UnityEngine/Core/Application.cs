// Stand-in of Unity: Application (a Windows desktop player), PlayerPrefs (a JSON file), Debug (the console), Resources, JsonUtility (Newtonsoft.Json).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Holds only some of Unity's platforms, with the same numeric values Unity gives them.
    /// </summary>
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

    public static class Application
    {
        static string s_DataPath;

        /// <summary>UNITY_PERSISTENT_DATA_PATH, else LocalApplicationData/companyName/productName (created on first use).</summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_DataPath == null)
                {
                    // The fallback here is LocalApplicationData (AppData\Local), while a Unity
                    // Windows player uses AppData\LocalLow\companyName\productName. The path is
                    // cached, so later changes to companyName or productName do not move it.
                    var env = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                    s_DataPath = !string.IsNullOrEmpty(env) ? env
                        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), companyName, productName);
                }
                Directory.CreateDirectory(s_DataPath);
                return s_DataPath;
            }
        }
        /// <summary>Stand-in only: points persistentDataPath (and PlayerPrefs, which reloads) at a folder.</summary>
        public static void SetPersistentDataPath(string path) { s_DataPath = path; PlayerPrefs.Reload(); }

        /// <summary>
        /// Gives the program's base folder, whereas a Unity Windows player returns the folder named
        /// after its executable with a _Data suffix.
        /// </summary>
        public static string dataPath => AppContext.BaseDirectory;
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string temporaryCachePath { get { var p = Path.Combine(Path.GetTempPath(), companyName, productName); Directory.CreateDirectory(p); return p; } }
        /// <summary>
        /// These are fixed values, while Unity reports the real platform, editor state, play mode
        /// and window focus, which can change at run time.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        // Read-only in Unity (set in the build settings); settable here for the player.
        public static string version { get; set; } = "1.0.0";
        public static string productName { get; set; } = "Program";
        public static string companyName { get; set; } = "DefaultCompany";
        public static string identifier { get; set; } = "com.DefaultCompany.Program";
        /// <summary>
        /// Unity reports the device's actual network state; here it is whatever was last set, local
        /// network by default.
        /// </summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; } = true;

        /// <summary>Sets Engine.QuitRequested and sends OnApplicationQuit.</summary>
        public static void Quit() => Quit(0);
        /// <summary>
        /// exitCode is ignored and the process keeps running, whereas Unity closes the player with
        /// that exit code. Any call after the first does nothing.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (Engine.QuitRequested) return;
            Engine.QuitRequested = true;
            Engine.Broadcast(Engine.Msg.OnApplicationQuit, null);
        }

        /// <summary>Stand-in only: the last URL given to OpenURL.</summary>
        public static string LastOpenedURL { get; set; }
        /// <summary>
        /// Only records and logs the URL, whereas Unity opens it with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) { LastOpenedURL = url; Debug.Log("OpenURL: " + url); }
    }

    public static class PlayerPrefs
    {
        static readonly object s_Lock = new object();
        static Dictionary<string, object> s_Data;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Data
        {
            get
            {
                if (s_Data != null) return s_Data;
                s_Data = new Dictionary<string, object>();
                try
                {
                    if (File.Exists(FilePath))
                        foreach (var p in JObject.Parse(File.ReadAllText(FilePath)).Properties())
                            s_Data[p.Name] = p.Value.Type == JTokenType.Integer ? (object)(int)(long)p.Value
                                : p.Value.Type == JTokenType.Float ? (float)(double)p.Value : (string)p.Value;
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs file unreadable: " + e.Message); }
                return s_Data;
            }
        }

        /// <summary>Stand-in only: forgets the values in memory; the next read loads the file again (as a restart does).</summary>
        public static void Reload() { lock (s_Lock) s_Data = null; }

        /// <summary>
        /// Every change is written to disk at once, whereas Unity keeps changes in memory until
        /// Save or a normal quit.
        /// </summary>
        static void Set(string key, object value) { lock (s_Lock) { Data[key] = value; Write(); } }
        static T Get<T>(string key, T fallback) { lock (s_Lock) return Data.TryGetValue(key, out var v) && v is T t ? t : fallback; }
        static void Write()
        {
            var tmp = FilePath + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(Data, Formatting.Indented));
            File.Move(tmp, FilePath, true);
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static bool HasKey(string key) { lock (s_Lock) return Data.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Lock) { if (Data.Remove(key)) Write(); } }
        public static void DeleteAll() { lock (s_Lock) { Data.Clear(); Write(); } }
        public static void Save() { lock (s_Lock) Write(); }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Stand-in only: every message logged (type, text), from any thread.</summary>
        public static event Action<LogType, string> Logged;
        /// <summary>Stand-in only: false keeps the console quiet (Logged still fires).</summary>
        public static bool WriteToConsole { get; set; } = true;
        /// <summary>
        /// Always false, whereas Unity returns true in the Editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => false;

        static void Write(LogType type, string text)
        {
            if (WriteToConsole)
            {
                if (type == LogType.Log) Console.Out.WriteLine(text);
                else Console.Error.WriteLine((type == LogType.Warning ? "Warning: " : "Error: ") + text);
            }
            Logged?.Invoke(type, text);
        }

        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
        /// <summary>
        /// The context is dropped, whereas Unity uses it to highlight that object in the Editor's
        /// console.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception?.ToString());
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message?.ToString()); }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();

        /// <summary>Stand-in only: makes an asset loadable by path. A GameObject (or a component's GameObject) becomes a
        /// prefab asset (see Engine.AsPrefab). Without registration Load returns null (missing art).</summary>
        public static void Register(string path, Object asset)
        {
            var go = asset as GameObject ?? (asset as Component)?.gameObject;
            if (go != null && !go.m_IsAsset) Engine.AsPrefab(go);
            s_Assets[path] = asset;
        }
        internal static void Clear() => s_Assets.Clear();

        static Object Find(string path, Type type)
        {
            if (!s_Assets.TryGetValue(path, out var a) || a == null) return null;
            if (type.IsInstanceOfType(a)) return a;
            var go = a as GameObject ?? (a as Component)?.gameObject;
            return go != null && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }
        public static T Load<T>(string path) where T : Object => (T)Find(path, typeof(T));
        public static Object Load(string path) => Find(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance) => Find(path, systemTypeInstance);
        public static T[] LoadAll<T>(string path) where T : Object =>
            s_Assets.Keys.Where(k => k == path || path == "" || k.StartsWith(path.TrimEnd('/') + "/")).Select(k => Find(k, typeof(T))).OfType<T>().ToArray();
        /// <summary>
        /// Unloads nothing and returns an operation that is already finished, whereas Unity frees
        /// assets that have no references, asynchronously.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new DoneOperation(); op.Finish(); return op; }
    }

    sealed class DoneOperation : AsyncOperation { internal void Finish() => Complete(); }

    // Unity's JSON: public and [SerializeField] fields (no properties) of serializable types; null strings, lists and
    // serializable classes are written as empty values; references to engine objects as {"instanceID":n}; keys that are
    // missing leave the field as it was.
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            EqualityComparer = ReferenceEqualityComparer.Instance,
            MaxDepth = 64,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sw = new StringWriter();
            using (var w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                JsonSerializer.Create(s_Settings).Serialize(w, obj);
            return sw.ToString();
        }
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            return Parse(json).ToObject(type, JsonSerializer.Create(s_Settings));
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrWhiteSpace(json)) return;
            using (var r = Parse(json).CreateReader()) JsonSerializer.Create(s_Settings).Populate(r, objectToOverwrite);
        }
        static JObject Parse(string json)
        {
            JToken t;
            try { t = JToken.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            return t as JObject ?? throw new ArgumentException("JSON must represent an object type.");
        }

        sealed class FieldResolver : DefaultContractResolver
        {
            // Unity's serializer calls no constructor with parameters: a class without a parameterless one starts blank.
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                if (!objectType.IsValueType && !objectType.IsAbstract && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                {
                    c.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
                    c.DefaultCreatorNonPublic = false;
                }
                return c;
            }
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var list = new List<MemberInfo>();
                for (var t = type; t != null && t != typeof(object) && !Cloner.IsEngineBase(t); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (Cloner.IsSerialized(f) && list.All(m => m.Name != f.Name)) list.Add(f);
                return list;
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                var f = (FieldInfo)member;
                p.Readable = p.Writable = true;
                p.ValueProvider = new Provider(f);
                var et = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.IsGenericType ? f.FieldType.GetGenericArguments()[0] : null;
                if (typeof(Object).IsAssignableFrom(f.FieldType)) p.Converter = RefConverter.Instance;
                else if (et != null && typeof(Object).IsAssignableFrom(et)) p.ItemConverter = RefConverter.Instance;
                return p;
            }
        }

        sealed class Provider : IValueProvider
        {
            readonly FieldInfo m_Field;
            public Provider(FieldInfo f) { m_Field = f; }
            public void SetValue(object target, object value) => m_Field.SetValue(target, value);
            public object GetValue(object target) => m_Field.GetValue(target) ?? Cloner.EmptyValue(m_Field.FieldType);
        }

        sealed class RefConverter : JsonConverter
        {
            public static readonly RefConverter Instance = new RefConverter();
            public override bool CanConvert(Type t) => typeof(Object).IsAssignableFrom(t);
            public override void WriteJson(JsonWriter w, object value, JsonSerializer s)
            {
                w.WriteStartObject(); w.WritePropertyName("instanceID");
                w.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
                w.WriteEndObject();
            }
            public override object ReadJson(JsonReader r, Type t, object existing, JsonSerializer s) { JToken.Load(r); return existing; }
        }
    }
}

namespace UnityEngine.Device
{
    // Unity's device-simulator view of Application: the same values as UnityEngine.Application.
    public static class Application
    {
        public static string persistentDataPath => UnityEngine.Application.persistentDataPath;
        public static string temporaryCachePath => UnityEngine.Application.temporaryCachePath;
        public static RuntimePlatform platform => UnityEngine.Application.platform;
        public static bool isMobilePlatform => UnityEngine.Application.isMobilePlatform;
        public static bool isEditor => UnityEngine.Application.isEditor;
        public static string version => UnityEngine.Application.version;
        public static NetworkReachability internetReachability => UnityEngine.Application.internetReachability;
        public static void OpenURL(string url) => UnityEngine.Application.OpenURL(url);
        public static void Quit() => UnityEngine.Application.Quit();
    }
}
