// Stand-in for the engine's Time, Debug, Application, Screen, Input, PlayerPrefs and SceneManager: only the
// members the game's scripts call, plus the setters the host uses to feed frames and typed input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float realDelta)
        {
            frameCount++;
            unscaledTime += realDelta;
            // The step is not capped here, unlike Unity, which limits deltaTime by
            // Time.maximumDeltaTime.
            deltaTime = realDelta * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            deltaTime = time = unscaledTime = 0f;
            frameCount = 0;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message?.ToString(), "");
        /// <summary>
        /// The "Warning: " prefix, and "Error: " on the next line, reach both the console and
        /// logMessageReceived here, unlike Unity, which passes the message unchanged.
        /// </summary>
        public static void LogWarning(object message) => Write(LogType.Warning, "Warning: " + message, "");
        public static void LogError(object message) => Write(LogType.Error, "Error: " + message, "");

        public static void LogException(Exception e)
        {
            // Only the first three stack-trace lines are kept here, unlike Unity, which passes the
            // whole trace.
            string trace = string.Join("\n", (e.StackTrace ?? "").Split('\n').Take(3).Select(l => l.TrimEnd()));
            Write(LogType.Exception, $"Exception: {e.GetType().Name}: {e.Message}", trace);
        }

        private static void Write(LogType type, string text, string trace)
        {
            Console.Out.WriteLine(trace.Length > 0 ? text + "\n" + trace : text);
            Application.Report(text, trace, type);
        }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        /// <summary>Set by Quit; the host ends when it sees it.</summary>
        internal static bool quitRequested;
        /// <summary>Set by a host or test to pretend a network state; null reads the machine's interfaces.</summary>
        internal static NetworkReachability? reachabilityOverride;

        public static bool isPlaying => true;
        public static bool isMobilePlatform => false;

        public static NetworkReachability internetReachability
        {
            get
            {
                if (reachabilityOverride.HasValue) return reachabilityOverride.Value;
                bool up = NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                    n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
                return up ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
            }
        }

        public static void Quit()
        {
            PlayerPrefs.Save();
            quitRequested = true;
        }

        internal static void Report(string text, string trace, LogType type) => logMessageReceived?.Invoke(text, trace, type);

        internal static void Reset()
        {
            quitRequested = false;
            reachabilityOverride = null;
            logMessageReceived = null;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed here, unlike Unity, which reports the real window or display size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, LeftShift, RightShift, LeftArrow, RightArrow, UpArrow, DownArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();
        private static bool mouseHeld, mouseDown, mouseUp;

        public static Vector3 mousePosition { get; internal set; }
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
        /// <summary>
        /// Only the left button (0) can ever read as pressed here, unlike Unity, which also tracks
        /// the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyUp(KeyCode key) => released.Contains(key);

        /// <summary>Host: presses or releases the left button; the Down/Up state lasts one frame.</summary>
        internal static void SetMouseButton(bool pressed)
        {
            if (pressed == mouseHeld) return;
            mouseHeld = pressed;
            if (pressed) mouseDown = true;
            else mouseUp = true;
        }

        /// <summary>Host: holds or releases a key; a release is seen by GetKeyUp for one frame.</summary>
        internal static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed) held.Add(key);
            else if (held.Remove(key)) released.Add(key);
        }

        internal static void EndFrame()
        {
            mouseDown = mouseUp = false;
            released.Clear();
        }

        internal static void Reset()
        {
            held.Clear();
            EndFrame();
            mouseHeld = false;
            mousePosition = Vector3.zero;
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> values;
        private static string File => Path.Combine(Engine.DataFolder, "playerprefs.json");

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                {
                    values = System.IO.File.Exists(File)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(System.IO.File.ReadAllText(File))
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) =>
            Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) =>
            Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = JsonSerializer.SerializeToElement(value);
        public static void SetString(string key, string value) => Values[key] = JsonSerializer.SerializeToElement(value);

        public static void Save()
        {
            if (values != null) System.IO.File.WriteAllText(File, JsonSerializer.Serialize(values));
        }

        /// <summary>Drops the cached values so the next read loads the data folder's file again.</summary>
        internal static void Reload() => values = null;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
        public static Scene GetActiveScene() => new Scene { name = Engine.ActiveScene };
    }
}
