// Stand-in of the Unity engine's host services: Application, PlayerPrefs (kept in a file), Input,
// Event for OnGUI, Screen and Cursor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>One data folder holds the data, persistent and cache paths; LAUNCHER_DATA
        /// points it elsewhere.</summary>
        public static string DataFolder => Path.GetFullPath(Environment.GetEnvironmentVariable("LAUNCHER_DATA") ?? "launcher-data");
        public static string dataPath => Path.Combine(DataFolder, "Launcher_Data");
        public static string persistentDataPath => Path.Combine(DataFolder, "persistent");
        public static string temporaryCachePath => Path.Combine(DataFolder, "temp");
        /// <summary>
        /// The version is always "1.0.0", isPlaying is always true and internetReachability always
        /// reports a local network, unlike Unity, which reads the project version, is false outside
        /// play mode in the editor and reports the real network state.
        /// </summary>
        public static string version => "1.0.0";
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = 60;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>The browser is a host: the URL is printed.</summary>
        public static void OpenURL(string url) => EngineLoop.Print("[Browser] Open " + url);

        public static void Quit()
        {
            EngineLoop.Print("[Application] Quit");
            EngineLoop.quitRequested = true;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath) Reload();
                return values;
            }
        }

        internal static void Reload()
        {
            loadedFrom = FilePath;
            values = File.Exists(loadedFrom)
                ? File.ReadAllLines(loadedFrom).Select(l => l.Split('\t', 2)).Where(p => p.Length == 2)
                    .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => Uri.UnescapeDataString(p[1]))
                : new Dictionary<string, string>();
        }

        static void Set(string key, string value)
        {
            Values[key] = value;
            // Every change is written to the file at once, unlike Unity, which keeps changes in
            // memory until Save or quit.
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, Values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && int.TryParse(v, out int i) ? i : defaultValue;
        public static void SetFloat(string key, float value) => Set(key, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        public static float GetFloat(string key, float defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
    }

    public enum KeyCode { None = 0, Mouse0 = 323, Mouse1 = 324 }
    public enum EventType { MouseDown = 0, MouseUp = 1, Repaint = 7, Layout = 8 }
    public enum CursorMode { Auto, ForceSoftware }

    public static class Input
    {
        static bool held, up;
        /// <summary>Bottom-left origin, as Unity's.</summary>
        public static Vector3 mousePosition { get; private set; }

        /// <summary>
        /// Only the left button (0) and KeyCode.Mouse0 are tracked; every other button or key
        /// always reads false here, unlike Unity.
        /// </summary>
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
        public static bool GetKey(KeyCode key) => key == KeyCode.Mouse0 && held;

        /// <summary>A left press or release at (x, y) from the top-left, as typed input gives it.</summary>
        public static void SimulateMouse(bool press, float x, float y)
        {
            mousePosition = new Vector3(x, Screen.height - y, 0);
            held = press;
            if (!press) up = true;
            Event.Queue(new Event { type = press ? EventType.MouseDown : EventType.MouseUp, button = 0, mousePosition = new Vector2(x, y) });
        }

        internal static void EndFrame() { up = false; }
    }

    public class Event
    {
        static readonly List<Event> pending = new List<Event>();
        public static Event current { get; internal set; } = new Event();
        public EventType type;
        public int button;
        /// <summary>Top-left origin, as GUI coordinates.</summary>
        public Vector2 mousePosition;

        internal static void Queue(Event e) => pending.Add(e);

        /// <summary>The queued input events, then one repaint at the pointer.</summary>
        internal static List<Event> TakePending()
        {
            // Only one Repaint is added after the queued input, with no Layout events, unlike
            // Unity, which sends Layout before OnGUI input and repaint passes.
            var events = pending.ToList();
            pending.Clear();
            events.Add(new Event { type = EventType.Repaint, mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) });
            return events;
        }
    }

    public static class Screen
    {
        public static int width => (int)Window.GetRect().width;
        public static int height => (int)Window.GetRect().height;
        /// <summary>
        /// Always 1920 x 1080 at 60 Hz here, unlike Unity, which reports the real display mode.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRate = 60 };
    }

    public static class Cursor
    {
        public static string current = "default";

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode mode)
        {
            // The hotspot and mode are ignored, and the cursor image is only recorded by texture
            // name.
            current = texture == null ? "default" : texture.name;
        }
    }
}
