// Stand-in for Unity's UnityEngine.Application, PlayerPrefs and SceneManagement.SceneManager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class Application
    {
        public static event Action quitting;

        public static bool isEditor => false;
        public static bool isPlaying => true;
        internal static bool QuitRequested { get; set; }

        public static string persistentDataPath
        {
            get
            {
                // The folder comes from an environment variable or the local application-data
                // folder, not from Unity's company and product settings.
                var path = Environment.GetEnvironmentVariable("SIMSPACESTATION_DATA");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SimSpaceStation");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string temporaryCachePath
        {
            get
            {
                var path = Path.Combine(persistentDataPath, "cache");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void Quit()
        {
            if (Registry.InFrame)
            {
                QuitRequested = true;
            }
            else
            {
                Engine.Quit();
            }
        }

        internal static void RaiseQuitting() => quitting?.Invoke();

        internal static void ClearQuitting() => quitting = null;
    }

    public class PlayerPrefs
    {
        private static Store _store;

        private class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Store Data
        {
            get
            {
                if (_store == null)
                {
                    _store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
                }
                return _store;
            }
        }

        internal static void Unload() => _store = null;

        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Data, new JsonSerializerOptions { WriteIndented = true }));

        public static bool HasKey(string key) => Data.Ints.ContainsKey(key) || Data.Floats.ContainsKey(key) || Data.Strings.ContainsKey(key);

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Data.Ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Data.Floats.TryGetValue(key, out var v) ? v : defaultValue;

        public static void SetInt(string key, int value)
        {
            DeleteOthers(key);
            Data.Ints[key] = value;
            // Every set writes the whole file at once, whereas Unity keeps changes in memory until
            // Save or quitting.
            Save();
        }

        public static void SetFloat(string key, float value)
        {
            DeleteOthers(key);
            Data.Floats[key] = value;
            Save();
        }

        private static void DeleteOthers(string key)
        {
            Data.Ints.Remove(key);
            Data.Floats.Remove(key);
            Data.Strings.Remove(key);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode
    {
        Single = 0,
    }

    public class SceneManager
    {
        internal static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
        private static string _active;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene { name = _active };

        internal static void Reset() => _active = null;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!Builders.TryGetValue(sceneName, out var build))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            // Outside a frame the scene is built at once, whereas Unity's LoadScene finishes
            // loading in the next frame.
            if (Registry.InFrame)
            {
                Registry.EndOfFrame.Add(() => Load(sceneName, build, mode));
            }
            else
            {
                Load(sceneName, build, mode);
            }
        }

        private static void Load(string sceneName, Action build, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in Registry.Objects.ToArray())
                {
                    if (go.transform.parent == null && !go._dontDestroyOnLoad)
                    {
                        Registry.DestroyNow(go);
                    }
                }
            }
            _active = sceneName;
            build();
            sceneLoaded?.Invoke(GetActiveScene(), mode);
        }
    }
}
