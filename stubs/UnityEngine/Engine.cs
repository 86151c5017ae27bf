// Stand-in for the Unity engine: the static services (Debug, Time, Input, Application, PlayerPrefs,
// Resources, SceneManager) and the small components with no UI (Sprite, AudioSource, ParticleSystem, Camera).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Player")]

namespace Unity
{
    // Eight scripts import this namespace and use nothing from it.
    internal static class Placeholder { }
}

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message?.ToString() ?? "Null");
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + (message?.ToString() ?? "Null"));
    }

    public static class Time
    {
        public static float deltaTime => Runtime.deltaTime;
    }

    public enum KeyCode { Tab, Return, UpArrow, DownArrow, LeftArrow, RightArrow }

    // Keys pressed by the player hold for one frame (GetKeyDown), then are released (GetKeyUp) the next.
    public static class Input
    {
        internal static Vector3 _mouse;
        public static Vector3 mousePosition => _mouse;
        public static bool GetKeyDown(KeyCode key) => Runtime.keysDown.Contains(Runtime.KeyName(key.ToString()));
        public static bool GetKeyDown(string name) => Runtime.keysDown.Contains(Runtime.KeyName(name));
        public static bool GetKeyUp(string name) => Runtime.keysUp.Contains(Runtime.KeyName(name));
    }

    public static class Application
    {
        public static void Quit() => Runtime.Quit();
    }

    // Kept in a JSON file under the user's application-data folder, written at each change.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_values;
        internal static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "unity3d", "Game", "PlayerPrefs.json");

        static Dictionary<string, string> Values()
        {
            if (s_values != null) return s_values;
            try { s_values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)); } catch { }
            return s_values ??= new Dictionary<string, string>();
        }

        static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values()));
        }

        public static string GetString(string key, string defaultValue) => Values().TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) { Values()[key] = value; Save(); }
        public static void DeleteKey(string key) { if (Values().Remove(key)) Save(); }
    }

    public class Sprite : Object
    {
        public Rect rect { get; internal set; }
    }

    // There is no art: every path gives a blank sprite of fixed size named by its path.
    public static class Resources
    {
        static readonly Dictionary<string, Sprite> s_sprites = new Dictionary<string, Sprite>();
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) != typeof(Sprite)) return null;
            if (!s_sprites.TryGetValue(path, out var s)) s_sprites[path] = s = new Sprite { name = path, rect = new Rect(100, 100) };
            return (T)(Object)s;
        }
    }

    public class AsyncOperation
    {
        internal string _scene;
        public bool allowSceneActivation { get; set; } = true;
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
    }

    public class AudioSource : Behaviour
    {
        public bool loop;
        public void Play() { }
    }

    public class ParticleSystem : Component
    {
        // No effect asset here: a one-second system whose particles live one second.
        internal float _duration = 1, _lifetime = 1;
        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }
            public float duration => _ps._duration;
            public float startLifetimeMultiplier { get => _ps._lifetime; set => _ps._lifetime = value; }
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main => Runtime.SceneObject<Camera>("Main Camera");
        // The screen is the world here: no projection.
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName) => Runtime.pendingLoad = new AsyncOperation { _scene = sceneName };
    }
}
