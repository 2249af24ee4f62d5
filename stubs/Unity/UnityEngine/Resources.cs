// Stand-in for Unity's UnityEngine.Resources: assets are JSON files under the resources folder (see StandIn.Serialized).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class Resources
    {
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance) => Assets.Load(path, systemTypeInstance);

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var list = new List<T>();
            foreach (var asset in LoadAll(path, typeof(T)))
            {
                list.Add((T)asset);
            }
            return list.ToArray();
        }

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var list = new List<Object>();
            var folder = Path.Combine(Assets.Root, path);
            // In this stub a path that names a single asset rather than a folder gives an empty
            // array. Unity returns just that asset in this case.
            if (!Directory.Exists(folder))
            {
                return list.ToArray();
            }
            var files = new List<string>(Directory.GetFiles(folder));
            files.Sort(StringComparer.Ordinal);
            foreach (var file in files)
            {
                var ext = Path.GetExtension(file);
                if (ext != ".json" && ext != ".txt")
                {
                    continue;
                }
                var asset = Assets.Load(Path.Combine(path, Path.GetFileNameWithoutExtension(file)), systemTypeInstance);
                if (asset != null && systemTypeInstance.IsInstanceOfType(asset) && !list.Contains(asset))
                {
                    list.Add(asset);
                }
            }
            return list.ToArray();
        }
    }
}
