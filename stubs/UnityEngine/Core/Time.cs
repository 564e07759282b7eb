// Stand-in for Unity's Time and Debug: game time advanced by EngineHost.Frame, realtimeSinceStartup read from
// the real clock (as the engine's), logging to stderr.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        internal static double s_time;
        internal static double s_fixedTime;
        internal static double s_unscaledTime;
        internal static double s_levelLoadTime;
        internal static float s_deltaTime = 1f / 30f;
        internal static float s_unscaledDeltaTime = 1f / 30f;
        internal static float s_smoothDeltaTime;
        internal static long s_fixedSteps;
        internal static bool s_inFixedStep;
        private static float s_fixedDeltaTime = 0.02f;
        private static float s_timeScale = 1f;
        // The real clock since the start, plus the real time a test let pass without waiting (EngineHost.SkipRealTime).
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();
        internal static double s_realSkipped;

        public static float time { get { return (float)(s_inFixedStep ? s_fixedTime : s_time); } }
        public static float deltaTime { get { return s_inFixedStep ? s_fixedDeltaTime : s_deltaTime; } }
        public static float fixedTime { get { return (float)s_fixedTime; } }
        public static float unscaledTime { get { return (float)s_unscaledTime; } }
        public static float unscaledDeltaTime { get { return s_unscaledDeltaTime; } }
        public static float realtimeSinceStartup { get { return (float)RealSeconds; } }
        public static float timeSinceLevelLoad { get { return (float)(s_time - s_levelLoadTime); } }
        public static float smoothDeltaTime { get { return s_smoothDeltaTime; } }
        public static int frameCount { get; internal set; }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        public static float fixedDeltaTime
        {
            get { return s_fixedDeltaTime; }
            set { s_fixedDeltaTime = Math.Max(0.0001f, value); }
        }

        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = Math.Max(0f, value); }
        }

        internal static double RealSeconds
        {
            get { return s_clock.Elapsed.TotalSeconds + s_realSkipped; }
        }

        internal static void Reset()
        {
            s_clock.Restart();
            s_realSkipped = 0.0;
            s_time = s_fixedTime = s_unscaledTime = s_levelLoadTime = 0.0;
            s_deltaTime = s_unscaledDeltaTime = EngineHost.FrameTime;
            s_smoothDeltaTime = 0f;
            s_fixedSteps = 0;
            s_inFixedStep = false;
            s_fixedDeltaTime = 0.02f;
            s_timeScale = 1f;
            frameCount = 0;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// The value is fixed at true here, unlike Unity, where it is false in player builds that
        /// are not development builds.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        private static void Write(string level, object message)
        {
            Console.Error.WriteLine("[" + level + "] " + message);
        }

        public static void Log(object message)
        {
            // Plain logs and warnings print only when EngineHost.Verbose is set, unlike Unity,
            // which always logs them; errors, exceptions and failed asserts always print.
            if (EngineHost.Verbose)
            {
                Write("Log", message);
            }
        }

        public static void Log(object message, Object context)
        {
            // The context object is dropped, unlike Unity, which uses it to point out the object
            // in the editor.
            Log(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Log(string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            if (EngineHost.Verbose)
            {
                Write("Warning", message);
            }
        }

        public static void LogWarning(object message, Object context)
        {
            LogWarning(message);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            LogWarning(string.Format(format, args));
        }

        public static void LogError(object message)
        {
            Write("Error", message);
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            LogError(string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            Write("Exception", exception);
        }

        public static void LogException(Exception exception, Object context)
        {
            LogException(exception);
        }

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                LogError("Assertion failed");
            }
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition)
            {
                LogError("Assertion failed: " + message);
            }
        }

        /// <summary>
        /// These draw calls do nothing here, unlike Unity, which draws the line or ray in the Scene
        /// view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        /// <summary>
        /// Does nothing here, unlike Unity, which pauses the editor.
        /// </summary>
        public static void Break() { }
    }
}
