// Stand-in for the Unity engine (UnityEngine): Gizmos, the editor's scene-view drawing. Nothing is drawn.
namespace UnityEngine
{
    public class Gizmos
    {
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
    }
}
