// Stand-in for Unity's Debug: log lines go to standard error; errors and exceptions are also kept for the host and tests.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static bool Quiet { get; set; }

        public static void Log(object message) { Write(message); }
        public static void Log(object message, Object context) { Write(message); }
        public static void LogWarning(object message) { Write("Warning: " + message); }
        public static void LogWarning(object message, Object context) { Write("Warning: " + message); }
        public static void LogError(object message) { Engine.Errors.Add(message?.ToString()); Write("Error: " + message); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception e) { LogError(e.ToString()); }
        public static void LogException(Exception e, Object context) { LogError(e.ToString()); }
        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which shows the line in the editor's Scene
        /// view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f) { }
        public static void Break() { }

        static void Write(object message) { if (!Quiet) Console.Error.WriteLine(message); }
    }
}
