// Stand-in for Unity's UnityEngine.Debug: writes to a writer the Player can redirect (Engine.LogWriter).
using System;
using System.IO;

namespace UnityEngine
{
    public class Debug
    {
        internal static TextWriter Output;

        private static void Write(string prefix, object message)
        {
            (Output ?? Console.Out).WriteLine(prefix + (message ?? "Null"));
        }

        public static void Log(object message) => Write("", message);
        public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
        public static void LogWarning(object message) => Write("Warning: ", message);
        /// <summary>
        /// The context argument is ignored, whereas Unity uses it to link the message to that
        /// object in the Editor.
        /// </summary>
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogErrorFormat(string format, params object[] args) => Write("Error: ", string.Format(format, args));
        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context)
        {
            StandIn.Engine.Exceptions.Add(exception);
            Write("Exception: ", exception);
        }

        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                Write("Error: ", "Assertion failed: " + message);
            }
        }
    }
}
