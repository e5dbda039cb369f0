// Stand-in for the Unity engine's Debug: messages go to the console and to Application.logMessageReceived.
// UNITY_STANDIN_QUIET=1 (environment variable) keeps Log and LogWarning off the console (errors still show).
using System;

namespace UnityEngine
{
    /// <summary>Logging and debug drawing (drawing does nothing here).</summary>
    public static class Debug
    {
        static readonly bool s_Quiet = Environment.GetEnvironmentVariable("UNITY_STANDIN_QUIET") == "1";
        static readonly object s_Lock = new object();

        static void Write(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            if (!s_Quiet || type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
            {
                lock (s_Lock)
                {
                    if (type == LogType.Log)
                    {
                        Console.Out.WriteLine(text);
                    }
                    else if (type == LogType.Exception)
                    {
                        Console.Error.WriteLine("[" + type + "] " + text + Environment.NewLine + stackTrace);
                    }
                    else
                    {
                        Console.Error.WriteLine("[" + type + "] " + text);
                    }
                }
            }
            Application.RaiseLog(text, stackTrace ?? "", type);
        }

        static string Trace()
        {
            return new System.Diagnostics.StackTrace(2, true).ToString();
        }

        public static void Log(object message)
        {
            // Log and LogWarning give logMessageReceived an empty stack trace here, where Unity by
            // default passes the calling script's stack.
            Write(LogType.Log, message, null);
        }

        /// <summary>
        /// Context is ignored here; Unity uses it to link the console entry to that object in the
        /// Editor.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Write(LogType.Log, message, null);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message, null);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, message, null);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message, Trace());
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }

    }
}
