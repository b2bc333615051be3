// Stand-in for Unity's Debug (UnityEngine): writes to the console; Engine counts errors and exceptions.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }

        public static void LogError(object message)
        {
            Engine.errorCount++;
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Engine.exceptionCount++;
            Console.Error.WriteLine("Exception: " + exception);
        }

        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which draws the ray in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }

        public static void DebugBreak()
        {
            if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
        }
    }
}
