// Stand-in for the Unity engine (UnityEngine): Screen, Resolution and Cursor. Nothing is shown: they
// keep the values set (a 1920x1080 full-screen display by default).
namespace UnityEngine
{
    /// <summary>
    /// Keeps screen and cursor settings in static fields that the Clear methods put back to their
    /// defaults, with a visible, unlocked cursor and no texture.
    /// </summary>
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }

        public override string ToString() { return width + " x " + height; }
    }

    public static class Screen
    {
        static int s_width = 1920, s_height = 1080;
        static bool s_fullScreen = true;

        public static int width { get { return s_width; } }
        public static int height { get { return s_height; } }

        public static bool fullScreen
        {
            get { return s_fullScreen; }
            set { s_fullScreen = value; }
        }

        public static Resolution currentResolution { get { return new Resolution { width = s_width, height = s_height }; } }

        /// <summary>
        /// A fixed list of four sizes, unlike Unity, which lists the display's supported modes.
        /// </summary>
        public static Resolution[] resolutions
        {
            get {
                return new[] {
                    new Resolution { width = 1280, height = 720 },
                    new Resolution { width = 1366, height = 768 },
                    new Resolution { width = 1600, height = 900 },
                    new Resolution { width = 1920, height = 1080 }
                };
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_width = width;
            s_height = height;
            s_fullScreen = fullscreen;
        }

        internal static void Clear() { SetResolution(1920, 1080, true); }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }

    public static class Cursor
    {
        static bool s_visible = true;
        static CursorLockMode s_lockState = CursorLockMode.None;
        internal static Texture2D s_texture;

        public static bool visible
        {
            get { return s_visible; }
            set { s_visible = value; }
        }

        public static CursorLockMode lockState
        {
            get { return s_lockState; }
            set { s_lockState = value; }
        }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { s_texture = texture; }

        internal static void Clear()
        {
            s_visible = true;
            s_lockState = CursorLockMode.None;
            s_texture = null;
        }
    }
}
