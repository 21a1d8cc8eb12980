/*
 * Keeps a UI Text showing the value of localizedKey in the current language. Start caches the
 * Text, subscribes to language changes and fills the text at once. OnDestroy removes the
 * subscription.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SmartLocalization.Editor
{
    [RequireComponent(typeof(Text))]
    public class LocalizedText : MonoBehaviour
    {
        public string localizedKey = "INSERT_KEY_HERE";

        private Text textObject;

        void Start()
        {
            textObject = GetComponent<Text>();

            var manager = LanguageManager.Instance;
            manager.OnChangeLanguage += OnChangeLanguage;

            // Called directly so the text is filled before any language change happens.
            OnChangeLanguage(manager);
        }

        void OnDestroy()
        {
            if (LanguageManager.HasInstance)
            {
                LanguageManager.Instance.OnChangeLanguage -= OnChangeLanguage;
            }
        }

        void OnChangeLanguage(LanguageManager languageManager)
        {
            textObject.text = LanguageManager.Instance.GetTextValue(localizedKey);
        }
    }
}
