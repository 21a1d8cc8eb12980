// Stand-in for the Unity engine (UnityEngine): Canvas, CanvasGroup, GUI (immediate-mode: nothing is drawn or
// clicked), TextGenerator and TextGenerationSettings (no font: a string's characters and lines are
// counted), TextAnchor and HorizontalWrapMode.
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        MiddleCenter = 4
    }

    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1
    }

    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;
        bool m_Interactable = true;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
    }

    public static class GUI
    {
        // Nothing is shown, so the button is never clicked.
        public static bool Button(Rect position, string text) { return false; }
        public static void Box(Rect position, string text) { }
    }

    public struct TextGenerationSettings
    {
    }

    public class TextGenerator
    {
        int m_CharacterCount;
        int m_LineCount;

        public int characterCount { get { return m_CharacterCount; } }
        public int lineCount { get { return m_LineCount; } }

        // Counts the characters of the string and its lines (split at line breaks).
        public bool Populate(string str, TextGenerationSettings settings)
        {
            str = str ?? "";
            m_CharacterCount = str.Length;
            m_LineCount = str.Split('\n').Length;
            return true;
        }
    }
}
