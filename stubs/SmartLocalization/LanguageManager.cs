// Stand-in for SmartLocalization (namespace SmartLocalization): a small working replacement of its
// LanguageManager. Language data is read through UnityEngine.Resources from
// Resources/Localization/: languages.txt lists "code=English name" a line, and <code>.txt holds
// "key=value" a line for that language.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SmartLocalization
{
    public delegate void ChangeLanguageEventHandler(LanguageManager thisLanguageManager);

    public class LanguageManager : MonoBehaviour
    {
        private const string DataFolder = "Localization/";
        private const string DefaultLanguage = "en";

        private static LanguageManager instance;

        private Dictionary<string, string> texts = new Dictionary<string, string>();

        public event ChangeLanguageEventHandler OnChangeLanguage;

        public SmartCultureInfo CurrentlyLoadedCulture { get; private set; }

        /// <summary>
        /// Created on first use, on its own object that survives scene loads, with the default
        /// language loaded.
        /// </summary>
        public static LanguageManager Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject managerObject = new GameObject("LanguageManager");
                    instance = managerObject.AddComponent<LanguageManager>();
                    DontDestroyOnLoad(managerObject);
                    instance.Load(DefaultLanguage);
                }
                return instance;
            }
        }

        public static bool HasInstance
        {
            get { return instance != null; }
        }

        public string GetTextValue(string key)
        {
            string value;
            if (texts.TryGetValue(key, out value))
            {
                return value;
            }
            Debug.LogWarning("LanguageManager: no text for key \"" + key + "\" in language \"" + CurrentlyLoadedCulture.languageCode + "\"");
            return null;
        }

        public bool HasKey(string key)
        {
            return texts.ContainsKey(key);
        }

        /// <summary>
        /// Loads the language and raises OnChangeLanguage. A language without data is refused and
        /// the current one stays.
        /// </summary>
        public void ChangeLanguage(string languageCode)
        {
            if (Load(languageCode) && OnChangeLanguage != null)
            {
                OnChangeLanguage(this);
            }
        }

        public List<SmartCultureInfo> GetSupportedLanguages()
        {
            List<SmartCultureInfo> supported = new List<SmartCultureInfo>();
            foreach (KeyValuePair<string, string> language in ReadPairs(DataFolder + "languages"))
            {
                if (ReadPairs(DataFolder + language.Key) != null)
                {
                    supported.Add(new SmartCultureInfo(language.Key, language.Value));
                }
            }
            return supported;
        }

        private bool Load(string languageCode)
        {
            SmartCultureInfo culture = null;
            Dictionary<string, string> languages = ReadPairs(DataFolder + "languages");
            string englishName;
            if (languages != null && languageCode != null && languages.TryGetValue(languageCode, out englishName))
            {
                culture = new SmartCultureInfo(languageCode, englishName);
            }
            Dictionary<string, string> data = culture == null ? null : ReadPairs(DataFolder + languageCode);
            if (data == null)
            {
                Debug.LogError("LanguageManager: no language data for \"" + languageCode + "\"; the language stays \"" +
                               (CurrentlyLoadedCulture == null ? "none" : CurrentlyLoadedCulture.languageCode) + "\"");
                return false;
            }
            texts = data;
            CurrentlyLoadedCulture = culture;
            return true;
        }

        /// <summary>
        /// Reads a "key=value" a line text asset; empty lines and lines starting with '#' are
        /// skipped. Null when the asset does not exist.
        /// </summary>
        private static Dictionary<string, string> ReadPairs(string resourcePath)
        {
            TextAsset asset = Resources.Load(resourcePath) as TextAsset;
            if (asset == null)
            {
                return null;
            }
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            string content = Encoding.UTF8.GetString(asset.bytes).TrimStart('\uFEFF');
            foreach (string rawLine in content.Split('\n'))
            {
                string line = rawLine.TrimEnd('\r');
                int separator = line.IndexOf('=');
                if (line.Length == 0 || line[0] == '#' || separator <= 0)
                {
                    continue;
                }
                pairs[line.Substring(0, separator)] = line.Substring(separator + 1);
            }
            return pairs;
        }
    }
}
