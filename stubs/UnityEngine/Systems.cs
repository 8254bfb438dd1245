// Stand-in for the Unity engine's services: time, input, application, quality, PlayerPrefs,
// Resources with its asset types, and SceneManager.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1;
    }

    public enum KeyCode { Escape }
    public enum TouchPhase { Began }

    public struct Touch
    {
        public Vector3 position;
        public TouchPhase phase;
    }

    // A press lasts one frame; then the finger lifts.
    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static bool pressed;

        public static Vector3 mousePosition { get; private set; }
        public static int touchCount { get { return pressed ? 1 : 0; } }

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return pressed && button == 0; }
        /// <summary>
        /// True only in the frame of a press, the same as GetMouseButtonDown, whereas Unity keeps
        /// GetMouseButton true while the button is held.
        /// </summary>
        public static bool GetMouseButton(int button) { return pressed && button == 0; }
        /// <summary>
        /// The index is ignored and the phase is always Began; in Unity each index is its own
        /// touch, and its phase moves on to Moved, Stationary and Ended.
        /// </summary>
        public static Touch GetTouch(int i) { return new Touch { position = mousePosition, phase = TouchPhase.Began }; }

        internal static void Press(Vector3 at)
        {
            mousePosition = at;
            pressed = true;
        }

        internal static void EndFrame()
        {
            pressed = false;
            keysDown.Clear();
        }
    }

    public enum RuntimePlatform { LinuxPlayer, WebGLPlayer }

    public static class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isMobilePlatform { get { return false; } }

        public static void OpenURL(string url) { Host.Log("[url] " + url); }

        public static void Quit()
        {
            Host.Log("[quit]");
            // Only logs and raises the host's flag, whereas Unity's Quit ends the player.
            Host.Quitting = true;
        }
    }

    public static class QualitySettings
    {
        private static int level = 2;

        public static string[] names { get { return new[] { "Low", "Medium", "High" }; } }
        public static int GetQualityLevel() { return level; }
        /// <summary>
        /// applyExpensiveChanges is ignored.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = Math.Max(0, Math.Min(index, names.Length - 1)); }
    }

    // Kept in a file, one "type key value" line a key, so they are there on the next run.
    public static class PlayerPrefs
    {
        private static string file;
        private static Dictionary<string, object> keys = new Dictionary<string, object>();

        public static void Open(string path)
        {
            file = path;
            keys = new Dictionary<string, object>();
            if (!File.Exists(path))
                return;
            foreach (string[] f in File.ReadAllLines(path).Select(l => l.Split('\t')).Where(f => f.Length == 3))
                keys[f[1]] = f[0] == "i" ? int.Parse(f[2]) : f[0] == "f" ? float.Parse(f[2], CultureInfo.InvariantCulture) : (object)f[2];
        }

        private static void Save()
        {
            if (file == null)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            File.WriteAllLines(file, keys.Select(k => (k.Value is int ? "i" : k.Value is float ? "f" : "s") + "\t" + k.Key + "\t"
                + Convert.ToString(k.Value, CultureInfo.InvariantCulture)));
        }

        private static T Get<T>(string key, T fallback) { return keys.TryGetValue(key, out object v) && v is T t ? t : fallback; }

        private static void Set(string key, object value)
        {
            keys[key] = value;
            // Each change is written to the file at once, whereas Unity writes prefs on
            // PlayerPrefs.Save or on quitting.
            Save();
        }

        public static bool HasKey(string key) { return keys.ContainsKey(key); }
        public static int GetInt(string key, int fallback = 0) { return Get(key, fallback); }
        public static float GetFloat(string key, float fallback = 0) { return Get(key, fallback); }
        public static string GetString(string key, string fallback = "") { return Get(key, fallback); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }

        public static void DeleteKey(string key)
        {
            if (keys.Remove(key))
                Save();
        }

        public static void DeleteAll()
        {
            keys.Clear();
            Save();
        }
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public class AudioClip : Object
    {
        public float length;
    }

    public class Sprite : Object { }

    public class RuntimeAnimatorController : Object { }

    // Reads the game's Resources folder: .txt as TextAsset, .wav as AudioClip, .png as Sprite,
    // .controller as RuntimeAnimatorController; a missing one gives null.
    public static class Resources
    {
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type type)
        {
            string dir = Path.GetDirectoryName(Path.Combine(Root, path));
            if (!Directory.Exists(dir))
                return null;
            foreach (string f in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
            {
                Object asset = Read(f);
                if (asset != null && type.IsInstanceOfType(asset))
                {
                    asset.name = Path.GetFileNameWithoutExtension(f);
                    return asset;
                }
            }
            return null;
        }

        private static Object Read(string f)
        {
            switch (Path.GetExtension(f))
            {
                case ".txt":
                    return new TextAsset { text = File.ReadAllText(f) };
                case ".wav":
                    // Canonical header: bytes a second at 28, data size at 40.
                    byte[] b = File.ReadAllBytes(f);
                    return new AudioClip { length = (float)BitConverter.ToInt32(b, 40) / BitConverter.ToInt32(b, 28) };
                case ".png":
                    return new Sprite();
                case ".controller":
                    return new RuntimeAnimatorController();
            }
            return null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Takes effect at the end of the frame.
        public static void LoadScene(int sceneBuildIndex) { Host.RequestScene(sceneBuildIndex); }
    }
}
