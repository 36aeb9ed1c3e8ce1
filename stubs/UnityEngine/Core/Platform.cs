// Stand-in for Unity's Debug, Time, Application, Screen and Cursor: console logging, the simulated clock, app settings.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>Logging to the console: "log: ", "warning: ", "error: " lines.</summary>
    public static class Debug
    {
        static readonly object gate = new object();

        static void Write(string prefix, object message)
        {
            lock (gate)
            {
                Console.Out.WriteLine(prefix + (message?.ToString() ?? "Null"));
                Console.Out.Flush();
            }
        }

        /// <summary>Logs a message.</summary>
        public static void Log(object message) => Write("log: ", message);

        /// <summary>Logs a formatted message.</summary>
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));

        /// <summary>Logs a warning.</summary>
        public static void LogWarning(object message) => Write("warning: ", message);

        /// <summary>Logs an error.</summary>
        public static void LogError(object message) => Write("error: ", message);

        /// <summary>Logs a formatted error.</summary>
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));

        /// <summary>Logs an exception as an error line (with its stack when UNITY_STACKTRACE is set).</summary>
        public static void LogException(Exception exception)
        {
            while (exception is System.Reflection.TargetInvocationException && exception.InnerException != null)
            {
                exception = exception.InnerException;
            }
            bool stack = Environment.GetEnvironmentVariable("UNITY_STACKTRACE") != null;
            Write("error: ", stack ? exception.ToString() : $"{exception.GetType().Name}: {exception.Message}");
        }

    }

    /// <summary>The simulated clock: advances by Engine.FrameTime each frame.</summary>
    public static class Time
    {
        static double gameTime, realTime;

        /// <summary>Game time of this frame (seconds).</summary>
        public static float time => (float)gameTime;

        /// <summary>Game seconds since the last frame.</summary>
        public static float deltaTime { get; internal set; }

        /// <summary>Unscaled time of this frame.</summary>
        public static float unscaledTime => (float)realTime;

        /// <summary>Unscaled seconds since the last frame.</summary>
        public static float unscaledDeltaTime { get; internal set; }

        /// <summary>Seconds per fixed step (equals Engine.FrameTime here).</summary>
        public static float fixedDeltaTime { get; set; } = 0.02f;

        /// <summary>Frames run so far.</summary>
        public static int frameCount { get; internal set; }

        /// <summary>Scale of game time against unscaled time.</summary>
        public static float timeScale { get; set; } = 1f;

        internal static void Reset()
        {
            gameTime = realTime = 0;
            deltaTime = unscaledDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            realTime += step;
            deltaTime = step * timeScale;
            gameTime += deltaTime;
            fixedDeltaTime = step;
        }
    }

    /// <summary>Platforms the app can run on.</summary>
    public enum RuntimePlatform
    {
        /// <summary>Windows desktop.</summary>
        WindowsPlayer = 2,
        /// <summary>Android.</summary>
        Android = 11,
        /// <summary>Linux desktop.</summary>
        LinuxPlayer = 13
    }

    /// <summary>Kinds of network reachability.</summary>
    public enum NetworkReachability
    {
        /// <summary>No network.</summary>
        NotReachable,
        /// <summary>Mobile data.</summary>
        ReachableViaCarrierDataNetwork,
        /// <summary>Wi-Fi or cable.</summary>
        ReachableViaLocalAreaNetwork
    }

    /// <summary>Application settings and actions (paths, version, OpenURL, Quit).</summary>
    public static class Application
    {
        static string persistent = Path.Combine(Path.GetTempPath(), "unity-standin");
        static string streaming;

        /// <summary>Folder for saved data (set by Engine.Reset).</summary>
        public static string persistentDataPath
        {
            get => persistent;
            internal set => persistent = value;
        }

        /// <summary>Streaming assets folder: host-settable; STREAMING_ASSETS_PATH or persistentDataPath/StreamingAssets.</summary>
        public static string streamingAssetsPath
        {
            get => streaming ?? Environment.GetEnvironmentVariable("STREAMING_ASSETS_PATH") ?? Path.Combine(persistent, "StreamingAssets");
            set => streaming = value;
        }

        /// <summary>App version: host-settable; APP_VERSION or "1.0.0".</summary>
        public static string version { get; set; } = Environment.GetEnvironmentVariable("APP_VERSION") ?? "1.0.0";

        /// <summary>The platform (host-settable; Windows desktop by default).</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;

        /// <summary>True on a phone or tablet (here: Android).</summary>
        public static bool isMobilePlatform => platform == RuntimePlatform.Android;

        /// <summary>Whether the window has focus (host-settable).</summary>
        public static bool isFocused { get; set; } = true;

        /// <summary>Network reachability (host-settable).</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>Records the URL in Engine.OpenedUrls and logs it.</summary>
        public static void OpenURL(string url)
        {
            Engine.OpenedUrls.Add(url);
            Debug.Log("open url " + url);
        }

        /// <summary>Asks the app to quit: OnApplicationQuit runs, Engine.QuitRequested turns true.</summary>
        public static void Quit() => Engine.Quit();

        internal static void Reset(string path)
        {
            persistent = path;
            streaming = null;
            version = Environment.GetEnvironmentVariable("APP_VERSION") ?? "1.0.0";
            platform = RuntimePlatform.WindowsPlayer;
            isFocused = true;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }
    }

    /// <summary>Screen size (host-settable, 1920x1080 by default).</summary>
    public static class Screen
    {
        /// <summary>Width in pixels.</summary>
        public static int width { get; set; } = 1920;

        /// <summary>Height in pixels.</summary>
        public static int height { get; set; } = 1080;
    }

    /// <summary>Cursor lock modes.</summary>
    public enum CursorLockMode
    {
        /// <summary>Free.</summary>
        None,
        /// <summary>Locked to the center.</summary>
        Locked,
        /// <summary>Confined to the window.</summary>
        Confined
    }

    /// <summary>The mouse cursor's state.</summary>
    public static class Cursor
    {
        /// <summary>Lock mode.</summary>
        public static CursorLockMode lockState { get; set; }

        /// <summary>Visibility.</summary>
        public static bool visible { get; set; } = true;
    }
}
