// The stand-in's asset store behind Resources: reads <root>/<path>.json (or .txt) once and caches the asset per path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine.StandIn
{
    internal static class Assets
    {
        private static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();
        private static readonly Dictionary<string, TextAsset> _texts = new Dictionary<string, TextAsset>();

        public static string Root
        {
            get
            {
                // Unity loads from the build's Resources folders; here assets are files under this
                // directory, taken from the environment variable or else next to the program.
                var root = Environment.GetEnvironmentVariable("SIMSPACESTATION_RESOURCES");
                return string.IsNullOrEmpty(root) ? Path.Combine(AppContext.BaseDirectory, "Resources") : root;
            }
        }

        public static void Clear()
        {
            _cache.Clear();
            _texts.Clear();
        }

        private static string Key(string path) => path.Replace('\\', '/').Trim('/');

        public static Object Load(string path, Type type)
        {
            var key = Key(path);
            var file = Path.Combine(Root, key + ".json");
            if (!File.Exists(file))
            {
                file = Path.Combine(Root, key + ".txt");
                if (!File.Exists(file))
                {
                    return null;
                }
            }
            if (type == typeof(TextAsset) || file.EndsWith(".txt"))
            {
                if (!_texts.TryGetValue(key, out var text))
                {
                    text = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(key) };
                    _texts[key] = text;
                }
                return type.IsInstanceOfType(text) ? text : null;
            }
            // A .json with "$type" becomes that object and one without becomes a GameObject
            // hierarchy, where Unity gives a .json under Resources only as a TextAsset.
            if (!_cache.TryGetValue(key, out var asset))
            {
                using var document = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
                asset = Create(key, document.RootElement.Clone());
            }
            if (asset is GameObject prefab && typeof(Component).IsAssignableFrom(type))
            {
                return prefab.GetComponent(type);
            }
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        private static Object Create(string key, JsonElement data)
        {
            var name = Path.GetFileName(key);
            if (data.TryGetProperty("$type", out var typeName))
            {
                var type = Serialized.FindType(typeName.GetString(), typeof(Object));
                if (type == null)
                {
                    Debug.LogError($"Resources: unknown type '{typeName.GetString()}' in {key}");
                    return null;
                }
                var asset = (Object)Fields.Create(type);
                asset.name = name;
                _cache[key] = asset;
                Serialized.Fill(asset, data);
                if (asset is ScriptableObject)
                {
                    Messages.Send(asset, "Awake");
                    Messages.Send(asset, "OnEnable");
                }
                return asset;
            }
            var context = new Serialized.Context();
            var root = Serialized.BuildGameObject(data, context, null);
            if (!data.TryGetProperty("name", out _))
            {
                root.name = name;
            }
            _cache[key] = root;
            context.FillAll();
            return root;
        }
    }
}
