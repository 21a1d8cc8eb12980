// Stand-in for the Unity engine (UnityEngine): Application. The loaded level is the active scene;
// Quit is recorded (StandIn.QuitRequested) so the player loop stops; OpenURL only logs the address.
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Application
    {
        internal static string s_persistentDataPath = Path.Combine(System.AppContext.BaseDirectory, "PersistentData");
        internal static SystemLanguage s_systemLanguage = SystemLanguage.English;
        internal static bool s_quitRequested;

        public static string persistentDataPath
        {
            get {
                Directory.CreateDirectory(s_persistentDataPath);
                return s_persistentDataPath;
            }
        }

        /// <summary>
        /// Fixed at English in this stub, whereas Unity reports the operating system's language.
        /// </summary>
        public static SystemLanguage systemLanguage { get { return s_systemLanguage; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isConsolePlatform { get { return false; } }

        public static string loadedLevelName { get { return SceneManager.GetActiveScene().name; } }
        public static int loadedLevel { get { return SceneManager.GetActiveScene().buildIndex; } }

        public static void LoadLevel(int index)
        {
            string name = SceneManager.NameOfBuildIndex(index);
            // An index with no scene does nothing here, where Unity logs an error instead.
            if (name != null) SceneManager.LoadScene(name, LoadSceneMode.Single);
        }

        public static void LoadLevel(string name) { SceneManager.LoadScene(name, LoadSceneMode.Single); }

        public static void LoadLevelAdditive(string name) { SceneManager.LoadScene(name, LoadSceneMode.Additive); }

        public static void Quit()
        {
            s_quitRequested = true;
            PlayerPrefs.Save();
        }

        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
    }
}
