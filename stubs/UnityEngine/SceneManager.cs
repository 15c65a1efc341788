// Stand-in for UnityEngine.SceneManagement: the build list (Host.SetBuildScenes), loading by name or index records
// the active scene and raises sceneLoaded; the host builds the scene's objects (no scene files are read).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public partial struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public string path { get { return "Assets/Scenes/" + name + ".unity"; } }
        public bool isLoaded { get { return buildIndex >= 0 || name == "DontDestroyOnLoad"; } }
        public bool IsValid() { return name != null; }
        public int rootCount { get { return GetRootGameObjects().Length; } }
        public GameObject[] GetRootGameObjects()
        {
            var self = this;
            return Host.Objects.Where(g => !g.destroyed && g.transform.parent == null && g.scene == self).ToArray();
        }
        internal static Scene DontDestroyOnLoadScene { get { return new Scene { name = "DontDestroyOnLoad", buildIndex = -1 }; } }
        public static bool operator ==(Scene a, Scene b) { return a.name == b.name && a.buildIndex == b.buildIndex; }
        public static bool operator !=(Scene a, Scene b) { return !(a == b); }
        public override bool Equals(object o) { return o is Scene && (Scene)o == this; }
        public override int GetHashCode() { return (name ?? "").GetHashCode() ^ buildIndex; }
    }

    public static partial class SceneManager
    {
        static readonly List<string> buildScenes = new List<string>();
        static Scene active = new Scene { name = "SampleScene", buildIndex = 0 };

        /// <summary>Every scene loaded so far, in order (host side).</summary>
        public static readonly List<string> LoadHistory = new List<string>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        internal static void SetBuildScenes(string[] names)
        {
            buildScenes.Clear();
            buildScenes.AddRange(names);
            active = names.Length > 0 ? new Scene { name = names[0], buildIndex = 0 } : new Scene { name = "SampleScene", buildIndex = 0 };
        }

        internal static void ResetScenes()
        {
            buildScenes.Clear();
            LoadHistory.Clear();
            active = new Scene { name = "SampleScene", buildIndex = 0 };
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
        }

        /// <summary>
        /// Stays 1 even after additive loads, unlike Unity, which counts every loaded scene.
        /// </summary>
        public static int sceneCount { get { return 1; } }
        public static int sceneCountInBuildSettings { get { return buildScenes.Count; } }
        public static Scene GetActiveScene() { return active; }
        public static bool SetActiveScene(Scene scene) { active = scene; return true; }
        /// <summary>
        /// Gives the active scene for any index, where Unity returns the scene in that slot.
        /// </summary>
        public static Scene GetSceneAt(int index) { return active; }
        /// <summary>
        /// Finds any scene in the build list, loaded or not, where Unity searches only loaded
        /// scenes.
        /// </summary>
        public static Scene GetSceneByName(string name) { int i = buildScenes.IndexOf(name); return i < 0 ? new Scene() : new Scene { name = name, buildIndex = i }; }
        public static Scene GetSceneByBuildIndex(int index) { return index >= 0 && index < buildScenes.Count ? new Scene { name = buildScenes[index], buildIndex = index } : new Scene(); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            int i = buildScenes.FindIndex(n => n == sceneName || n.EndsWith("/" + sceneName));
            if (i < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            Load(i, mode);
        }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= buildScenes.Count)
            {
                Debug.LogError("Cannot load scene: Invalid scene with build index " + sceneBuildIndex);
                return;
            }
            Load(sceneBuildIndex, mode);
        }
        /// <summary>
        /// The scene is loaded before this returns, where Unity finishes the load in a later frame.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName) { LoadScene(sceneName); return new AsyncOperation(); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { LoadScene(sceneName, mode); return new AsyncOperation(); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { LoadScene(sceneBuildIndex); return new AsyncOperation(); }
        /// <summary>
        /// Unloads nothing and raises no sceneUnloaded event.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName) { return new AsyncOperation(); }

        static void Load(int index, LoadSceneMode mode)
        {
            var old = active;
            var scene = new Scene { name = buildScenes[index], buildIndex = index };
            if (mode == LoadSceneMode.Single)
            {
                active = scene;
                sceneUnloaded?.Invoke(old);
                activeSceneChanged?.Invoke(old, scene);
            }
            LoadHistory.Add(scene.name);
            Time.LevelLoaded();
            sceneLoaded?.Invoke(scene, mode);
        }
    }
}
