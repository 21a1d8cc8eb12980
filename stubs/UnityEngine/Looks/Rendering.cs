// Stand-in for the Unity engine (UnityEngine.Rendering): src only names the namespace (WorldMap.cs); this
// enum of it makes the namespace exist.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }
}
