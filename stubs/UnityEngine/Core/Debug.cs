// Stand-in for the Unity engine (UnityEngine): Debug. Log, LogWarning and LogError write to standard
// output; the lines drawn for the editor are not drawn.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.Out.WriteLine(Text(message)); }
        public static void LogWarning(object message) { Console.Out.WriteLine("Warning: " + Text(message)); }
        public static void LogError(object message) { Console.Out.WriteLine("Error: " + Text(message)); }

        // How the engine reports an exception thrown by a message, a coroutine or an Invoke.
        internal static void LogException(Exception e) { LogError(e); }

        static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }
}
