// Stand-in for Unity's Application, Debug and the Android Java bridge (no Java here: calls are written out and kept).
using System;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, WebGLPlayer = 17 }

    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static RuntimePlatform platform => StandIn.platform;
        public static bool isEditor => StandIn.isEditor;
        /// <summary>
        /// Comes from an assembly version, unlike Unity, which gives the project's version setting.
        /// </summary>
        public static string version => System.Reflection.Assembly.Load("GarleTra").GetName().Version.ToString(3);

        public static void Quit() => World.quit = true;

        internal static void Log(LogType type, object message)
        {
            var text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            var handlers = logMessageReceived;
            handlers?.Invoke(text, new System.Diagnostics.StackTrace(2).ToString(), type);
        }

        internal static void Reset() => logMessageReceived = null;
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Log(LogType.Log, message);
        public static void LogWarning(object message) => Application.Log(LogType.Warning, message);
        public static void LogError(object message) => Application.Log(LogType.Error, message);
        public static void LogException(Exception exception) => Application.Log(LogType.Exception, exception);
    }

    public class AndroidJavaClass : IDisposable
    {
        readonly string className;

        public AndroidJavaClass(string className) { this.className = className; }

        /// <summary>
        /// Only prints and records the call, unlike Unity, which calls into Java.
        /// </summary>
        public void CallStatic(string methodName, params object[] args)
        {
            Console.WriteLine($"{className}.{methodName}({string.Join(", ", args)})");
            StandIn.androidCalls.Add((className + "." + methodName, args));
        }

        public void Dispose() { }
    }
}

namespace UnityEngine.Android
{
    public struct Permission { }
}
