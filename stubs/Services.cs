// Stand-in for Unity's Application, PlayerPrefs, Debug, Input and Screen.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { LinuxPlayer, WebGLPlayer }

    public static class Application
    {
        public static string persistentDataPath { get { Directory.CreateDirectory(Host.persistentDataPath); return Host.persistentDataPath; } }
        /// <summary>
        /// Fixed at LinuxPlayer, whatever machine runs it.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        /// <summary>
        /// Only sets a flag for the host to read; Unity closes the running player.
        /// </summary>
        public static void Quit() { Host.quitRequested = true; }
    }

    /// <summary>
    /// Kept across runs in one file of the persistent data folder: read when first used, written
    /// when a value is set or deleted.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static string file { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        /// <summary>Forgets what is in memory only; the next use reads the file again.</summary>
        internal static void Forget() { prefs = null; }

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs == null)
                {
                    prefs = new Dictionary<string, object>();
                    if (File.Exists(file))
                        foreach (KeyValuePair<string, JsonElement> pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)))
                            prefs[pair.Key] = pair.Value.ValueKind == JsonValueKind.Number ? pair.Value.GetInt32() : pair.Value.GetString();
                }
                return prefs;
            }
        }

        static void Write() { File.WriteAllText(file, JsonSerializer.Serialize(prefs)); }

        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Prefs.Remove(key)) Write(); }
        public static void SetInt(string key, int value) { Prefs[key] = value; Write(); }
        public static void SetString(string key, string value) { Prefs[key] = value; Write(); }
        public static int GetInt(string key) { return Prefs.TryGetValue(key, out object v) && v is int i ? i : 0; }
        public static string GetString(string key) { return Prefs.TryGetValue(key, out object v) && v is string s ? s : ""; }
    }

    public static class Debug
    {
        public static void Log(object message) { Host.Log(message == null ? "Null" : message.ToString()); }
        /// <summary>Pauses the loop.</summary>
        public static void Break() { Host.paused = true; }
    }

    public enum KeyCode { Escape }

    /// <summary>A key is down for the one frame the host pressed it in.</summary>
    public static class Input
    {
        public static bool GetKeyDown(string name) { return Host.keyDown != null && Host.keyDown == name; }
        public static bool GetKeyDown(KeyCode key) { return GetKeyDown(key.ToString().ToLowerInvariant()); }
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Screen
    {
        /// <summary>
        /// A fixed pair of modes, not the monitor's list that Unity reports.
        /// </summary>
        public static Resolution[] resolutions { get; } = { new Resolution { width = 1280, height = 720 }, new Resolution { width = 1920, height = 1080 } };
        public static Resolution currentResolution { get; private set; } = resolutions[0];
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            currentResolution = new Resolution { width = width, height = height };
            fullScreenMode = fullscreenMode;
        }
    }
}
