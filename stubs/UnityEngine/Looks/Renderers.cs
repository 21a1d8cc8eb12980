// Stand-in for the Unity engine (UnityEngine): Renderer, SpriteRenderer, MeshRenderer, MeshFilter, Mesh,
// Material, Sprite, Texture, Texture2D and MovieTexture. Nothing is drawn: they keep their values.
namespace UnityEngine
{
    public class Texture : Object
    {
        int m_Width;
        int m_Height;

        protected Texture() { }

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    // A legacy movie: it keeps its play flag and loop setting; no frame is decoded.
    public class MovieTexture : Texture
    {
        bool m_Playing;
        bool m_Loop;

        // No movie is decoded, so it has no sound track.
        public AudioClip audioClip { get { return null; } }
        public bool isPlaying { get { return m_Playing; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }

        public void Play() { m_Playing = true; }
        public void Stop() { m_Playing = false; }
    }

    public class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;

        Sprite() { }

        public Texture2D texture { get { return m_Texture; } }
        public Rect rect { get { return m_Rect; } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { m_Texture = texture, m_Rect = rect };
        }
    }

    public class Material : Object
    {
        Color m_Color = Color.white;
        // The renderer whose own copy this is (see Renderer.material).
        internal Renderer m_Owner;

        internal Material() { }

        public Material(Material source)
        {
            name = source.name;
            m_Color = source.m_Color;
        }

        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public class Mesh : Object
    {
    }

    public class MeshFilter : Component
    {
    }

    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = new Material[0];
        string m_SortingLayerName = "Default";

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }

        // As in Unity, reading material or materials gives this renderer its own copies of shared
        // materials, so changing them does not change other renderers.
        Material Own(Material m)
        {
            if (m is null) return new Material { m_Owner = this };
            if (ReferenceEquals(m.m_Owner, this)) return m;
            Material copy = new Material(m);
            copy.m_Owner = this;
            return copy;
        }

        public Material material
        {
            get {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = Own(m_Materials[0]);
                return m_Materials[0];
            }
            set {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material[] materials
        {
            get {
                for (int i = 0; i < m_Materials.Length; i++) m_Materials[i] = Own(m_Materials[i]);
                return (Material[])m_Materials.Clone();
            }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        Sprite m_Sprite;
        Color m_Color = Color.white;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }
}
