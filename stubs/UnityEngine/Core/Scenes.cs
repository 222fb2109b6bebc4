// Stand-in of Unity: UnityEngine.SceneManagement (scenes are built by code that the player registers).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public enum UnloadSceneOptions { None, UnloadAllEmbeddedSceneObjects }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        SceneManager.SceneData Data => SceneManager.Find(m_Handle);
        public int handle => m_Handle;
        public string name => Data?.name;
        public int buildIndex => Data?.buildIndex ?? -1;
        public bool isLoaded => Data != null && !Data.building;
        public bool IsValid() => Data != null;
        public GameObject[] GetRootGameObjects() { int h = m_Handle; return Engine.FindObjectsOfType<Transform>(true).Where(t => t.parent == null && t.gameObject.m_SceneHandle == h).Select(t => t.gameObject).ToArray(); }
        public int rootCount => GetRootGameObjects().Length;
        public bool Equals(Scene o) => o.m_Handle == m_Handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
    }

    public static class SceneManager
    {
        internal sealed class SceneData { public int handle, buildIndex; public string name; public bool building; }
        sealed class Pending { public int index; public LoadSceneMode mode; public AsyncOperation op; public SceneData unload; }
        sealed class SceneOperation : AsyncOperation { internal void Done() => Complete(); internal void Progress(float p) => SetProgress(p); }

        internal const int DontDestroyHandle = -1;
        static readonly List<(string name, Action build)> s_Registered = new List<(string, Action)>();
        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static readonly List<Pending> s_Pending = new List<Pending>();
        static readonly SceneData s_DontDestroy = new SceneData { handle = DontDestroyHandle, buildIndex = -1, name = "DontDestroyOnLoad" };
        static int s_NextHandle = 1, s_Active;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        static SceneManager() => ResetState();

        /// <summary>Stand-in only: registers a scene; its build index is the registration order (same name: replaced in place).
        /// The build action creates the scene's objects.</summary>
        public static void Register(string name, Action build)
        {
            int i = s_Registered.FindIndex(r => r.name == name);
            if (i >= 0) s_Registered[i] = (name, build); else s_Registered.Add((name, build));
        }
        /// <summary>Stand-in only: when true, objects created by a scene's build action get Awake/OnEnable only after the
        /// whole build has run (as a scene file loads); when false (default) at once, as AddComponent does.</summary>
        public static bool DeferAwakeDuringBuild { get; set; }

        public static int sceneCountInBuildSettings => s_Registered.Count;
        public static int sceneCount => s_Loaded.Count;
        public static Scene GetActiveScene() => new Scene(s_Active);
        public static Scene GetSceneAt(int index) => new Scene(s_Loaded[index].handle);
        public static Scene GetSceneByName(string name) => new Scene(s_Loaded.FirstOrDefault(s => s.name == name)?.handle ?? 0);
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var old = GetActiveScene();
            s_Active = scene.m_Handle;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Queue(sceneBuildIndex, mode, null);
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Queue(IndexOf(sceneName), mode, null);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Queue(sceneBuildIndex, mode, new SceneOperation());
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Queue(IndexOf(sceneName), mode, new SceneOperation());

        public static AsyncOperation UnloadSceneAsync(string sceneName) => Unload(s_Loaded.FirstOrDefault(s => s.name == sceneName));
        /// <summary>
        /// The options argument is ignored in this stub and the call goes on as a plain unload by
        /// name, while Unity applies the options to the unload.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName, UnloadSceneOptions options) => UnloadSceneAsync(sceneName);
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => Unload(s_Loaded.FirstOrDefault(s => s.buildIndex == sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(Scene scene) => Unload(Find(scene.m_Handle));

        static int IndexOf(string name) => s_Registered.FindIndex(r => r.name == name || r.name.EndsWith("/" + name));

        static AsyncOperation Queue(int index, LoadSceneMode mode, AsyncOperation op)
        {
            if (index < 0 || index >= s_Registered.Count)
            {
                Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            s_Pending.Add(new Pending { index = index, mode = mode, op = op });
            return op;
        }

        static AsyncOperation Unload(SceneData scene)
        {
            if (scene == null) { Debug.LogError("Scene to unload is invalid"); return null; }
            if (s_Loaded.Count(s => s != scene) == 0) { Debug.LogError("Unloading the last loaded scene " + scene.name + ", is not supported."); return null; }
            var op = new SceneOperation();
            s_Pending.Add(new Pending { unload = scene, op = op });
            return op;
        }

        internal static int ActiveHandle => s_Building?.handle ?? s_Active;
        static SceneData s_Building;
        internal static bool IsBuilding(int handle) => DeferAwakeDuringBuild && s_Building != null && s_Building.handle == handle;
        internal static SceneData Find(int handle) => handle == DontDestroyHandle ? s_DontDestroy : s_Loaded.FirstOrDefault(s => s.handle == handle);

        // Runs at the start of each frame: the loads and unloads asked for since the last one.
        internal static void ProcessPending()
        {
            foreach (var p in s_Pending.ToArray())
            {
                if (p.op != null && !p.op.allowSceneActivation) { ((SceneOperation)p.op).Progress(0.9f); continue; }
                s_Pending.Remove(p);
                if (p.unload != null) { DestroyScene(p.unload); ((SceneOperation)p.op).Done(); continue; }
                Load(p.index, p.mode);
                (p.op as SceneOperation)?.Done();
            }
        }

        static void DestroyScene(SceneData scene)
        {
            foreach (var root in new Scene(scene.handle).GetRootGameObjects()) Engine.DestroyNow(root);
            s_Loaded.Remove(scene);
            sceneUnloaded?.Invoke(new Scene(scene.handle));
            if (s_Active == scene.handle && s_Loaded.Count > 0) s_Active = s_Loaded[0].handle;
        }

        static void Load(int index, LoadSceneMode mode)
        {
            var old = GetActiveScene();
            if (mode == LoadSceneMode.Single)
                foreach (var s in s_Loaded.ToArray()) DestroyScene(s);
            var scene = new SceneData { handle = s_NextHandle++, buildIndex = index, name = s_Registered[index].name, building = true };
            s_Loaded.Add(scene);
            if (mode == LoadSceneMode.Single) s_Active = scene.handle;
            Time.LevelLoaded();
            s_Building = scene;
            try { s_Registered[index].build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_Building = null; scene.building = false; }
            if (DeferAwakeDuringBuild)
                foreach (var root in new Scene(scene.handle).GetRootGameObjects())
                    if (root.activeInHierarchy) Engine.Activate(root);
            sceneLoaded?.Invoke(new Scene(scene.handle), mode);
            if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(old, GetActiveScene());
        }

        internal static void ResetState()
        {
            s_Loaded.Clear(); s_Pending.Clear(); s_Building = null;
            var untitled = new SceneData { handle = s_NextHandle++, buildIndex = -1, name = "" };
            s_Loaded.Add(untitled);
            s_Active = untitled.handle;
        }
    }
}
