// Stand-in for the Unity engine (UnityEngine.UI): Graphic, MaskableGraphic, Text, Image and RawImage. Nothing
// is drawn: they keep their values.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;
        // The alpha CrossFadeAlpha gives the graphic's canvas renderer (color keeps its own alpha, as in Unity).
        internal float m_CanvasAlpha = 1f;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public virtual Texture mainTexture { get { return null; } }

        // Nothing is drawn, so the fade ends at once.
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            m_CanvasAlpha = alpha;
        }

        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        string m_Text = "";
        TextAnchor m_Alignment = TextAnchor.UpperLeft;
        HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        bool m_BestFit;
        TextGenerator m_TextCache;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
        public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { m_HorizontalOverflow = value; } }
        public bool resizeTextForBestFit { get { return m_BestFit; } set { m_BestFit = value; } }

        public TextGenerator cachedTextGenerator
        {
            get {
                if (m_TextCache == null) m_TextCache = new TextGenerator();
                return m_TextCache;
            }
        }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents) { return new TextGenerationSettings(); }
    }

    public class Image : MaskableGraphic
    {
        Sprite m_Sprite;
        Sprite m_OverrideSprite;
        float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }

        // The sprite shown: the override when one is set, else sprite.
        public Sprite overrideSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
            set { m_OverrideSprite = value; }
        }

        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

        public override Texture mainTexture
        {
            get {
                Sprite shown = overrideSprite;
                return shown != null ? shown.texture : null;
            }
        }

        // The rect takes the size of the shown sprite.
        public override void SetNativeSize()
        {
            Sprite shown = overrideSprite;
            RectTransform rt = rectTransform;
            if (shown != null && rt != null) rt.sizeDelta = shown.rect.size;
        }
    }

    public class RawImage : MaskableGraphic
    {
        Texture m_Texture;

        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }

        public override Texture mainTexture { get { return m_Texture; } }
    }
}
