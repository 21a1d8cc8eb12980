// Stand-in for LibTessDotNet: only its Vec3 struct, which src/LibTessDotNet/Tess.cs names.
namespace LibTessDotNet
{
    public struct Vec3
    {
        public float X, Y, Z;
    }
}
