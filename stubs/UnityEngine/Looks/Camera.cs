// Stand-in for the Unity engine (UnityEngine): Camera. Nothing is drawn; a camera keeps its settings, and
// ScreenPointToRay casts from a perspective camera (Unity's default) at the camera's pose, with the field of
// view spanning Screen.height.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float m_FieldOfView = 60f;
        float m_OrthographicSize = 5f;
        Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get {
                foreach (Camera c in FindObjectsOfType<Camera>()) {
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                }
                return null;
            }
        }

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }

        // A ray from the camera through the screen point (pixels, origin bottom left).
        public Ray ScreenPointToRay(Vector3 position)
        {
            float width = Screen.width, height = Screen.height;
            float x = position.x / width * 2f - 1f;
            float y = position.y / height * 2f - 1f;
            float halfHeight = System.MathF.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 local = new Vector3(x * halfHeight * width / height, y * halfHeight, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }
    }
}
