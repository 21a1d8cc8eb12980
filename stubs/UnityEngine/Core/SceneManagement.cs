// Stand-in for the Unity engine (UnityEngine.SceneManagement): SceneManager, Scene and LoadSceneMode.
// Scenes are not files here: a host or a test registers a scene name with a build callback that creates
// its objects. Loads happen at the start of the next frame; a single load destroys every object that
// DontDestroyOnLoad did not keep; an unregistered name loads an empty scene.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    // A loaded scene (or the hidden one that DontDestroyOnLoad moves objects to).
    internal sealed class SceneData
    {
        internal readonly string name;
        internal readonly int buildIndex;
        internal bool isLoaded = true;

        internal SceneData(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal readonly SceneData m_data;

        internal Scene(SceneData data) { m_data = data; }

        public string name { get { return m_data?.name; } }
        public int buildIndex { get { return m_data != null ? m_data.buildIndex : -1; } }
        public bool isLoaded { get { return m_data != null && m_data.isLoaded; } }

        public GameObject[] GetRootGameObjects()
        {
            if (!isLoaded) throw new ArgumentException("The scene is not loaded.");
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in PlayerLoop.liveGameObjects) {
                if (!go.m_destroyed && go.m_transform.m_parent is null && go.m_scene == m_data) roots.Add(go);
            }
            return roots.ToArray();
        }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_data == rhs.m_data; }
        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_data != rhs.m_data; }
        public override bool Equals(object other) { return other is Scene s && s.m_data == m_data; }
        public override int GetHashCode() { return m_data != null ? m_data.GetHashCode() : 0; }
    }

    public static class SceneManager
    {
        sealed class PendingLoad
        {
            public string name;
            public LoadSceneMode mode;
            public AsyncOperation operation;
        }

        static readonly List<KeyValuePair<string, Action>> s_registered = new List<KeyValuePair<string, Action>>();
        static readonly List<PendingLoad> s_pending = new List<PendingLoad>();
        static readonly List<SceneData> s_loaded = new List<SceneData>();
        static SceneData s_active;
        static SceneData s_building;
        static SceneData s_dontDestroy;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() { Clear(); }

        // The scene new objects go to: the one being built, else the active one.
        internal static SceneData TargetScene { get { return s_building ?? s_active; } }

        internal static void Clear()
        {
            s_registered.Clear();
            s_pending.Clear();
            s_loaded.Clear();
            s_active = new SceneData("", -1);
            s_loaded.Add(s_active);
            s_building = null;
            s_dontDestroy = new SceneData("DontDestroyOnLoad", -1);
            sceneLoaded = null;
        }

        internal static void Register(string name, Action build)
        {
            s_registered.Add(new KeyValuePair<string, Action>(name, build));
        }

        internal static string NameOfBuildIndex(int index)
        {
            if (index < 0 || index >= s_registered.Count) {
                Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been registered.");
                return null;
            }
            return s_registered[index].Key;
        }

        public static Scene GetActiveScene() { return new Scene(s_active); }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || scene.m_data == s_dontDestroy) return false;
            s_active = scene.m_data;
            return true;
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation operation = new AsyncOperation();
            s_pending.Add(new PendingLoad { name = sceneName, mode = mode, operation = operation });
            return operation;
        }

        // DontDestroyOnLoad: a root object (with its children) moves to the scene that loads never unload.
        internal static void KeepOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.m_gameObject;
            if (!Object.IsAlive(go) || go.m_isAsset) return;
            if (go.m_transform.m_parent is not null) {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_transform.SetSceneOfTree(s_dontDestroy, false);
        }

        // At the start of a frame: the loads asked for since the last one, in order (loads asked for
        // meanwhile wait for the next frame).
        internal static void ProcessLoads()
        {
            if (s_pending.Count == 0) return;
            PendingLoad[] loads = s_pending.ToArray();
            s_pending.Clear();
            foreach (PendingLoad load in loads) LoadNow(load);
        }

        static void LoadNow(PendingLoad load)
        {
            if (load.mode == LoadSceneMode.Single) {
                foreach (GameObject go in PlayerLoop.liveGameObjects.ToArray()) {
                    if (!go.m_destroyed && go.m_transform.m_parent is null && go.m_scene != s_dontDestroy) PlayerLoop.DestroyNow(go);
                }
                // Unity raises SceneManager.sceneUnloaded for each scene a single load drops. This
                // stub has no such event, so these scenes only stop reporting isLoaded.
                foreach (SceneData unloaded in s_loaded) unloaded.isLoaded = false;
                s_loaded.Clear();
            }

            // For a name that is not in the build, Unity logs an error, loads nothing and keeps
            // the current scene. Here the name gets build index -1 and still becomes a loaded,
            // empty scene. On a single load, the old scene's objects are already destroyed by this
            // point.
            int index = s_registered.FindIndex(r => r.Key == load.name);
            SceneData scene = new SceneData(load.name, index);
            s_loaded.Add(scene);
            if (load.mode == LoadSceneMode.Single) s_active = scene;

            SceneData outer = s_building;
            s_building = scene;
            PlayerLoop.BeginDefer();
            try {
                if (index >= 0) s_registered[index].Value?.Invoke();
            } catch (Exception e) {
                Debug.LogException(e);
            } finally {
                s_building = outer;
                PlayerLoop.EndDefer();
            }
            load.operation.m_isDone = true;

            UnityAction<Scene, LoadSceneMode> handlers = sceneLoaded;
            if (handlers == null) return;
            foreach (UnityAction<Scene, LoadSceneMode> handler in handlers.GetInvocationList()) {
                try {
                    handler(new Scene(scene), load.mode);
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }
    }
}
