// Stand-in for the Unity engine: Debug (to the console) and GUIUtility (only the members DrainPlan calls).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Debug writes log and warning lines to standard output and errors to standard error.
    /// </summary>
    public static class Debug
    {
        private static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        public static void Log(object message)
        {
            Console.Out.WriteLine(Text(message));
        }

        public static void LogWarning(object message)
        {
            Console.Out.WriteLine("Warning: " + Text(message));
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + Text(message));
        }
    }

    public static class GUIUtility
    {
        private static string copyBuffer = "";

        public static string systemCopyBuffer
        {
            get { return copyBuffer; }
            set { copyBuffer = value ?? ""; }
        }
    }
}
