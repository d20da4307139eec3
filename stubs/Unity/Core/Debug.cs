// Stand-in for the Unity engine (Debug log and Time): written for this project, not Unity's code.
// Host: every log line goes to standard output (warnings prefixed "Warning: ", errors "Error: ") and to
// the Debug.logged event, which tests may listen to.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Host hook: raised for every log line with its type and text.</summary>
        public static event Action<LogType, string> logged;

        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            string prefix = type == LogType.Warning ? "Warning: " : type == LogType.Log ? "" : "Error: ";
            Console.Out.WriteLine(prefix + text);
            logged?.Invoke(type, text);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
    }

    /// <summary>Frame time: the host advances it by a fixed 1/60 s each frame (Engine.RunFrame).</summary>
    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime => unscaledDeltaTime * timeScale;
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
        /// <summary>The fixed length of one host frame.</summary>
        public const float FrameLength = 1f / 60f;
    }
}
