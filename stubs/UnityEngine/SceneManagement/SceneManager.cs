// Stand-in for UnityEngine.SceneManagement: the host registers the build's scene list and scene builders;
// LoadScene (next frame, single or additive) destroys the old scene's objects, builds the new one, raises sceneLoaded.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal const int DontDestroyOnLoadHandle = -1;
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        public int handle { get { return m_Handle; } }
        public string name { get { return SceneManager.s_Names.TryGetValue(m_Handle, out string n) ? n : m_Handle == DontDestroyOnLoadHandle ? "DontDestroyOnLoad" : null; } }
        public int buildIndex { get { return SceneManager.s_BuildList.IndexOf(name); } }
        public bool isLoaded { get { return SceneManager.s_Loaded.Contains(m_Handle); } }
        public GameObject[] GetRootGameObjects()
        {
            int h = m_Handle;
            return Engine.LiveObjects().Where(g => g.transform.parent == null && g.m_Scene == h).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) { return a.m_Handle == b.m_Handle; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Handle != b.m_Handle; }
        public override bool Equals(object o) { return o is Scene s && s == this; }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        internal static readonly List<string> s_BuildList = new List<string>();
        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        internal static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
        internal static readonly List<int> s_Loaded = new List<int>();
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> s_Pending = new List<(string, LoadSceneMode, AsyncOperation)>();
        static int s_NextHandle;
        internal static int s_ActiveHandle;
        internal static int? s_BuildingHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        static SceneManager() { Engine.ResetHooks += Reset; Reset(); }

        static void Reset()
        {
            s_BuildList.Clear(); s_Builders.Clear(); s_Names.Clear(); s_Loaded.Clear(); s_Pending.Clear();
            sceneLoaded = null; sceneUnloaded = null;
            s_BuildingHandle = null;
            s_ActiveHandle = ++s_NextHandle;
            s_Names[s_ActiveHandle] = "Untitled";
            s_Loaded.Add(s_ActiveHandle);
        }

        /// <summary>Host: the build settings' scene list, index 0 first.</summary>
        public static void SetBuildScenes(params string[] names) { s_BuildList.Clear(); s_BuildList.AddRange(names); }
        /// <summary>Host: what a scene holds, built when it loads (objects created inside wake once all exist).</summary>
        public static void RegisterSceneBuilder(string name, Action build) { s_Builders[name] = build; }

        public static Scene GetActiveScene() { return new Scene(s_ActiveHandle); }
        public static Scene GetSceneByName(string name) { return new Scene(s_Loaded.FirstOrDefault(h => s_Names[h] == name)); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadSceneAsync(sceneBuildIndex, mode); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= s_BuildList.Count)
            {
                Debug.LogError("Cannot load scene: Invalid scene index " + sceneBuildIndex);
                return null;
            }
            return LoadSceneAsync(s_BuildList[sceneBuildIndex], mode);
        }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!s_BuildList.Contains(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            // Unity's async load runs over several frames. Here the whole scene is built in one
            // step at the next ProcessPending.
            var op = new AsyncOperation();
            s_Pending.Add((sceneName, mode, op));
            return op;
        }

        /// <summary>Loads what LoadScene queued; the frame loop calls it at the start of a frame.</summary>
        internal static void ProcessPending()
        {
            while (s_Pending.Count > 0)
            {
                var p = s_Pending[0];
                s_Pending.RemoveAt(0);
                Load(p.name, p.mode);
                p.op.Complete();
            }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (int h in s_Loaded.ToArray()) Unload(h);
            }
            int handle = ++s_NextHandle;
            s_Names[handle] = name;
            s_Loaded.Add(handle);
            if (mode == LoadSceneMode.Single) s_ActiveHandle = handle;
            s_BuildingHandle = handle;
            try
            {
                if (s_Builders.TryGetValue(name, out Action build)) Engine.Build(build);
            }
            finally { s_BuildingHandle = null; }
            Debug.Log("Scene loaded: " + name);
            sceneLoaded?.Invoke(new Scene(handle), mode);
        }

        static void Unload(int handle)
        {
            foreach (GameObject go in new Scene(handle).GetRootGameObjects()) Engine.DestroyNow(go);
            s_Loaded.Remove(handle);
            sceneUnloaded?.Invoke(new Scene(handle));
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadSceneAsync(s_BuildList[sceneBuildIndex]); }
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            // Unity refuses to unload the last loaded scene and finishes unloading over later
            // frames. This stub unloads any loaded scene at once, even the last one.
            if (scene.isLoaded) Unload(scene.handle);
            if (s_ActiveHandle == scene.handle && s_Loaded.Count > 0) s_ActiveHandle = s_Loaded[0];
            op.Complete();
            return op;
        }
        public static bool UnloadScene(string sceneName) { return UnloadSceneAsync(sceneName).isDone; }
        public static bool UnloadScene(int sceneBuildIndex) { return UnloadSceneAsync(sceneBuildIndex).isDone; }
    }
}
