// Stand-in for Unity (no rendering, physics or audio output): time, input, screen, application, player prefs,
// logging, layers and resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>The fixed frame time the host runs frames at.</summary>
        public static float fixedFrameTime = 1f / 60f;
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static int frameCount { get; private set; }
        internal static void Advance() { deltaTime = fixedFrameTime; time += deltaTime; frameCount++; }
        internal static void Reset() { deltaTime = 0; time = 0; frameCount = 0; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), once = new HashSet<KeyCode>();
        internal static bool mouseDown;
        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        /// <summary>
        /// Only the left button (0) is ever reported here, so any other button gives false, while
        /// Unity reports each button.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;

        /// <summary>Host: the key goes down in the next frame and up after it.</summary>
        public static void Press(KeyCode key) { if (!held.Contains(key)) down.Add(key); held.Add(key); once.Add(key); }
        /// <summary>Host: the key goes down in the next frame and stays held.</summary>
        public static void Hold(KeyCode key) { if (!held.Contains(key)) down.Add(key); held.Add(key); }
        public static void Release(KeyCode key) { held.Remove(key); once.Remove(key); }

        internal static void EndFrame()
        {
            down.Clear();
            foreach (var k in once) held.Remove(k);
            once.Clear();
            mouseDown = false;
        }
        internal static void Reset() { held.Clear(); down.Clear(); once.Clear(); mouseDown = false; mousePosition = Vector3.zero; }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed values that can be written, while Unity gives read-only properties that
        /// report the real size of the window.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class Application
    {
        /// <summary>
        /// This only sets a flag on the host and writes a log line, while Unity closes the player
        /// and logs nothing.
        /// </summary>
        public static void Quit() { UnityHost.QuitRequested = true; Debug.Log("Application.Quit"); }
    }

    /// <summary>Kept in a JSON file (PlayerPrefs.path), read on first use and written on Save.</summary>
    public static class PlayerPrefs
    {
        public static string path = Path.Combine(Environment.CurrentDirectory, "playerprefs.json");
        static Dictionary<string, JsonElement> values;
        static string loadedFrom;
        static bool dirty;

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null || loadedFrom != path)
                {
                    loadedFrom = path;
                    values = File.Exists(path)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) ?? new Dictionary<string, JsonElement>()
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defaultValue;
        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        public static void SetInt(string key, int value) { Values[key] = JsonSerializer.SerializeToElement(value); dirty = true; }
        public static void SetString(string key, string value) { Values[key] = JsonSerializer.SerializeToElement(value); dirty = true; }
        public static void DeleteKey(string key) { if (Values.Remove(key)) dirty = true; }
        public static void DeleteAll() { Values.Clear(); dirty = true; }
        public static void Save() { if (dirty) { File.WriteAllText(path, JsonSerializer.Serialize(Values)); dirty = false; } }
        internal static void Flush() => Save();
    }

    public static class Debug
    {
        static string Text(object m) => m?.ToString() ?? "Null";
        public static void Log(object message) => UnityHost.Record(Text(message), false);
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => UnityHost.Record("[warning] " + Text(message), false);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => UnityHost.Record("[error] " + Text(message), true);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception e) => UnityHost.Record("[exception] " + e, true);
    }

    public struct LayerMask
    {
        static readonly Dictionary<string, int> builtin = new Dictionary<string, int>
            { ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5 };
        static readonly Dictionary<string, int> layers = new Dictionary<string, int>(builtin);

        public int value;
        public static int NameToLayer(string name) => layers.TryGetValue(name, out int l) ? l : -1;
        /// <summary>Host: names a user layer (the project's tag manager).</summary>
        public static void Define(int layer, string name) => layers[name] = layer;
        internal static void Reset() { layers.Clear(); foreach (var p in builtin) layers[p.Key] = p.Value; }
    }

    public static class Resources
    {
        /// <summary>The Resources folder copied next to the build output.</summary>
        public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>
        /// This builds a new empty instance named after the path on each call, while Unity returns
        /// the real built-in asset.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = path;
            return asset;
        }

        public static T Load<T>(string path) where T : Object
        {
            // Only text assets are found here, and any other type gives null, while Unity can also
            // load prefabs, textures and other assets. For a given path, the first matching file
            // in sorted order is used.
            if (typeof(T) != typeof(TextAsset) && typeof(T) != typeof(Object)) return null;
            string dir = Path.Combine(root, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault();
            return file == null ? null : (T)(Object)new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }
}
