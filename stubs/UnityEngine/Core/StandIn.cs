// Stand-in for the Unity engine (UnityEngine): StandIn, the stand-in's own entry (not a Unity API). A host
// or a test registers scenes, makes prefabs, sets the device and folders, and runs the player loop N
// frames with a fixed step.
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class StandIn
    {
        // A clean state: every object gone, scenes cleared and unregistered, time 0, timeScale 1, input,
        // PlayerPrefs memory, screen and cursor cleared, Random seeded with 0, system language English,
        // the quit flag down. The folders (PersistentDataPath, ResourcesPath) stay as set.
        public static void Reset()
        {
            PlayerLoop.Clear();
            SceneManager.Clear();
            Time.Clear();
            Input.Clear();
            PlayerPrefs.Clear();
            Random.InitStateInternal(0);
            Screen.Clear();
            Cursor.Clear();
            Application.s_systemLanguage = SystemLanguage.English;
            Application.s_quitRequested = false;
            Physics2D.ResetState();
        }

        // Runs n frames of step seconds (unscaled); stops after the frame in which Application.Quit was called.
        public static void RunFrames(int n, float step = 1f / 60f)
        {
            for (int i = 0; i < n && !Application.s_quitRequested; i++) PlayerLoop.RunFrame(step);
        }

        // The scene of that name: build creates its objects when it loads. Build index = registration order.
        public static void RegisterScene(string name, Action build) { SceneManager.Register(name, build); }

        // Loads the first scene as the player starts a build: before the first frame, so the scenes its
        // Awake asks for come in at the start of frame 1, ahead of every Start.
        public static void LoadFirstScene(string name)
        {
            SceneManager.LoadScene(name, LoadSceneMode.Single);
            SceneManager.ProcessLoads();
        }

        // An asset GameObject outside every scene: found by no Find, sent no message; Instantiate makes
        // a live copy.
        public static GameObject NewPrefab(string name, Transform parent = null)
        {
            GameObject prefab = new GameObject(name, null, true);
            if (parent is not null) prefab.m_transform.SetParent(parent, false);
            return prefab;
        }

        public static bool QuitRequested { get { return Application.s_quitRequested; } }

        // Application.persistentDataPath (default: PersistentData beside the build). Setting it makes
        // PlayerPrefs read their file again from the new folder on next use.
        public static string PersistentDataPath
        {
            get { return Application.s_persistentDataPath; }
            set {
                Application.s_persistentDataPath = value;
                PlayerPrefs.Clear();
            }
        }

        // Where Resources.Load reads (default: Resources beside the build).
        public static string ResourcesPath
        {
            get { return Resources.s_path; }
            set { Resources.s_path = value; }
        }

        public static SystemLanguage SystemLanguage
        {
            get { return Application.s_systemLanguage; }
            set { Application.s_systemLanguage = value; }
        }
    }
}
