// The stand-in's reader of serialized values from JSON (assets, prefabs, scene data); public so the Player can reuse it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine.StandIn
{
    public static class Serialized
    {
        private static readonly Dictionary<(Type, string), FieldInfo> _fields = new Dictionary<(Type, string), FieldInfo>();
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        private static bool _assembliesLoaded;

        internal sealed class Context
        {
            public GameObject Root;
            public readonly List<(object Target, JsonElement Data)> Pending = new List<(object, JsonElement)>();

            public void FillAll()
            {
                foreach (var (target, data) in Pending)
                {
                    Fill(target, data, this);
                }
            }
        }

        /// <summary>Sets the serialized fields of target named in data; "$ref" paths resolve from the scene's root objects ("Root/Child").</summary>
        public static void Fill(object target, JsonElement data) => Fill(target, data, null);

        /// <summary>Reads one serialized value of the given type.</summary>
        public static object Read(JsonElement value, Type type) => Read(value, type, null);

        public static Type FindType(string name, Type baseType)
        {
            if (_types.TryGetValue(name, out var found) && baseType.IsAssignableFrom(found))
            {
                return found;
            }
            found = Search(name, baseType);
            if (found == null && !_assembliesLoaded)
            {
                _assembliesLoaded = true;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    foreach (var reference in assembly.GetReferencedAssemblies())
                    {
                        try
                        {
                            Assembly.Load(reference);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                found = Search(name, baseType);
            }
            if (found != null)
            {
                _types[name] = found;
            }
            return found;
        }

        public static IEnumerable<MethodInfo> StaticMethodsWith(Type attribute)
        {
            foreach (var reference in Assembly.GetEntryAssembly()?.GetReferencedAssemblies() ?? Array.Empty<AssemblyName>())
            {
                Assembly.Load(reference);
            }
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly == attribute.Assembly || Array.Exists(assembly.GetReferencedAssemblies(), a => a.Name == attribute.Assembly.GetName().Name))
                {
                    foreach (var t in assembly.GetTypes())
                    {
                        foreach (var method in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            if (method.IsDefined(attribute, false))
                            {
                                yield return method;
                            }
                        }
                    }
                }
            }
        }

        private static Type Search(string name, Type baseType)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (var t in types)
                {
                    if (t != null && (t.FullName == name || t.Name == name) && baseType.IsAssignableFrom(t) && !t.IsAbstract)
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        internal static GameObject BuildGameObject(JsonElement data, Context context, Transform parent)
        {
            var transformType = typeof(Transform);
            var components = data.TryGetProperty("components", out var list) ? list : default;
            if (components.ValueKind == JsonValueKind.Array)
            {
                foreach (var entry in components.EnumerateArray())
                {
                    var t = entry.TryGetProperty("$type", out var name) ? FindType(name.GetString(), typeof(Component)) : null;
                    if (t == typeof(RectTransform) || typeof(EventSystems.UIBehaviour).IsAssignableFrom(t) || t == typeof(Canvas))
                    {
                        transformType = typeof(RectTransform);
                    }
                }
            }
            var go = new GameObject(data.TryGetProperty("name", out var n) ? n.GetString() : "GameObject", transformType, false);
            context.Root ??= go;
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            if (data.TryGetProperty("active", out var active))
            {
                go._activeSelf = active.GetBoolean();
            }
            if (data.TryGetProperty("layer", out var layer))
            {
                go.layer = layer.GetInt32();
            }
            if (data.TryGetProperty("tag", out var tag))
            {
                go.tag = tag.GetString();
            }
            if (data.TryGetProperty("position", out var position))
            {
                go.transform.localPosition = (Vector3)Read(position, typeof(Vector3));
            }
            if (data.TryGetProperty("rotation", out var rotation))
            {
                go.transform.localRotation = (Quaternion)Read(rotation, typeof(Quaternion));
            }
            if (data.TryGetProperty("scale", out var scale))
            {
                go.transform.localScale = (Vector3)Read(scale, typeof(Vector3));
            }
            if (components.ValueKind == JsonValueKind.Array)
            {
                foreach (var entry in components.EnumerateArray())
                {
                    var typeName = entry.GetProperty("$type").GetString();
                    var type = FindType(typeName, typeof(Component));
                    if (type == null)
                    {
                        Debug.LogError($"Serialized: unknown component type '{typeName}' on '{go.name}'");
                        continue;
                    }
                    if (typeof(Transform).IsAssignableFrom(type))
                    {
                        context.Pending.Add((go.transform, entry));
                        continue;
                    }
                    var component = (Component)Fields.Create(type);
                    component._gameObject = go;
                    go.Components.Add(component);
                    context.Pending.Add((component, entry));
                }
            }
            if (data.TryGetProperty("children", out var children))
            {
                foreach (var child in children.EnumerateArray())
                {
                    BuildGameObject(child, context, go.transform);
                }
            }
            return go;
        }

        private static void Fill(object target, JsonElement data, Context context)
        {
            var type = target.GetType();
            foreach (var property in data.EnumerateObject())
            {
                if (property.Name.StartsWith("$"))
                {
                    continue;
                }
                var field = FindField(type, property.Name);
                if (field != null)
                {
                    field.SetValue(target, Read(property.Value, field.FieldType, context));
                    continue;
                }
                // Public properties with a setter are set too, and nested objects are filled
                // through getters; Unity's serializer writes fields only, never properties.
                var setter = type.GetProperty(property.Name, BindingFlags.Instance | BindingFlags.Public);
                if (setter != null && setter.GetSetMethod(true) != null && setter.GetIndexParameters().Length == 0)
                {
                    setter.SetValue(target, Read(property.Value, setter.PropertyType, context));
                }
                else if (setter != null && !setter.PropertyType.IsValueType && property.Value.ValueKind == JsonValueKind.Object && setter.GetValue(target) is { } existing)
                {
                    Fill(existing, property.Value, context);
                }
                else if (property.Name != "name")
                {
                    Debug.LogWarning($"Serialized: {type.Name} has no serialized field '{property.Name}'");
                }
            }
            if (target is ISerializationCallbackReceiver receiver)
            {
                receiver.OnAfterDeserialize();
            }
        }

        private static FieldInfo FindField(Type type, string name)
        {
            if (_fields.TryGetValue((type, name), out var found))
            {
                return found;
            }
            foreach (var f in Fields.Serialized(type))
            {
                if (f.Name == name || f.Name == "<" + name + ">k__BackingField")
                {
                    found = f;
                    break;
                }
                foreach (Serialization.FormerlySerializedAsAttribute former in f.GetCustomAttributes(typeof(Serialization.FormerlySerializedAsAttribute), false))
                {
                    if (former.oldName == name)
                    {
                        found ??= f;
                    }
                }
            }
            _fields[(type, name)] = found;
            return found;
        }

        private static object Read(JsonElement v, Type t, Context context)
        {
            if (v.ValueKind == JsonValueKind.Null)
            {
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            }
            if (t == typeof(string))
            {
                return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            }
            if (t == typeof(bool))
            {
                return v.ValueKind == JsonValueKind.String ? bool.Parse(v.GetString()) : v.GetBoolean();
            }
            if (t.IsEnum)
            {
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
            }
            if (t.IsPrimitive || t == typeof(decimal))
            {
                object number = v.ValueKind == JsonValueKind.String ? v.GetString() : t == typeof(float) || t == typeof(double) ? v.GetDouble() : v.GetDecimal();
                return Convert.ChangeType(number, t, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                return ReadObject(v, t, context);
            }
            if (t.IsArray)
            {
                var items = ReadItems(v, t.GetElementType(), context);
                var array = Array.CreateInstance(t.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(items[i], i);
                }
                return array;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in ReadItems(v, t.GetGenericArguments()[0], context))
                {
                    list.Add(item);
                }
                return list;
            }
            if (t == typeof(Quaternion) && v.ValueKind == JsonValueKind.Array && v.GetArrayLength() == 3)
            {
                return Quaternion.Euler((Vector3)Read(v, typeof(Vector3), context));
            }
            if (t == typeof(Color) && v.ValueKind == JsonValueKind.String)
            {
                return ParseHtmlColor(v.GetString());
            }
            if (t.IsValueType && v.ValueKind == JsonValueKind.Array)
            {
                object value = Activator.CreateInstance(t);
                if (t == typeof(Color))
                {
                    value = Color.white;
                }
                var fields = t.GetFields(BindingFlags.Instance | BindingFlags.Public);
                int i = 0;
                foreach (var item in v.EnumerateArray())
                {
                    fields[i].SetValue(value, Read(item, fields[i].FieldType, context));
                    i++;
                }
                return value;
            }
            var actual = v.ValueKind == JsonValueKind.Object && v.TryGetProperty("$type", out var typeName) ? FindType(typeName.GetString(), t) ?? t : t;
            var dictionary = DictionaryTypes(actual);
            // Dictionary types are read here, while Unity's serializer does not serialize
            // Dictionary fields at all.
            if (dictionary != null && !(v.ValueKind == JsonValueKind.Object && AllKeysAreFields(actual, v)))
            {
                var map = (IDictionary)Fields.Create(actual);
                if (v.ValueKind == JsonValueKind.Array)
                {
                    foreach (var pair in v.EnumerateArray())
                    {
                        map[Read(pair.GetProperty("Key"), dictionary[0], context)] = Read(pair.GetProperty("Value"), dictionary[1], context);
                    }
                }
                else
                {
                    foreach (var pair in v.EnumerateObject())
                    {
                        var key = dictionary[0] == typeof(string) ? pair.Name : Read(JsonDocument.Parse(JsonSerializer.Serialize(pair.Name)).RootElement, dictionary[0], context);
                        map[key] = Read(pair.Value, dictionary[1], context);
                    }
                }
                return map;
            }
            if (v.ValueKind == JsonValueKind.Array)
            {
                var collection = Fields.Create(actual);
                var add = actual.GetMethod("Add");
                var itemType = add.GetParameters()[0].ParameterType;
                foreach (var item in ReadItems(v, itemType, context))
                {
                    add.Invoke(collection, new[] { item });
                }
                return collection;
            }
            var instance = Fields.Create(actual);
            Fill(instance, v, context);
            return instance;
        }

        private static List<object> ReadItems(JsonElement v, Type itemType, Context context)
        {
            var items = new List<object>();
            foreach (var item in v.EnumerateArray())
            {
                items.Add(Read(item, itemType, context));
            }
            return items;
        }

        private static Type[] DictionaryTypes(Type t)
        {
            for (var b = t; b != null; b = b.BaseType)
            {
                if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                {
                    return b.GetGenericArguments();
                }
            }
            return null;
        }

        private static bool AllKeysAreFields(Type t, JsonElement v)
        {
            int count = 0;
            foreach (var property in v.EnumerateObject())
            {
                if (!property.Name.StartsWith("$") && FindField(t, property.Name) == null)
                {
                    return false;
                }
                count++;
            }
            return count > 0;
        }

        private static object ReadObject(JsonElement v, Type t, Context context)
        {
            if (v.ValueKind == JsonValueKind.String)
            {
                var asset = Assets.Load(v.GetString(), t == typeof(Object) ? typeof(Object) : t);
                if (asset == null)
                {
                    Debug.LogWarning($"Serialized: no {t.Name} asset at Resources path '{v.GetString()}'");
                }
                return asset;
            }
            if (v.TryGetProperty("$ref", out var path))
            {
                var go = FindPath(path.GetString(), context);
                if (go == null)
                {
                    Debug.LogWarning($"Serialized: no object at path '{path.GetString()}'");
                    return null;
                }
                return t.IsAssignableFrom(typeof(GameObject)) ? go : go.GetComponent(t);
            }
            var type = v.TryGetProperty("$type", out var typeName) ? FindType(typeName.GetString(), t) : t;
            var inline = (Object)Fields.Create(type);
            Fill(inline, v, context);
            return inline;
        }

        private static GameObject FindPath(string path, Context context)
        {
            if (context?.Root != null && !path.StartsWith("/"))
            {
                return path.Length == 0 ? context.Root : context.Root.transform.Find(path)?.gameObject;
            }
            var parts = path.TrimStart('/').Split('/', 2);
            foreach (var root in Engine.RootObjects())
            {
                if (root.name == parts[0])
                {
                    return parts.Length == 1 ? root : root.transform.Find(parts[1])?.gameObject;
                }
            }
            return null;
        }

        private static Color ParseHtmlColor(string text)
        {
            var hex = text.TrimStart('#');
            float Channel(int i) => i * 2 < hex.Length ? int.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber) / 255f : 1f;
            return new Color(Channel(0), Channel(1), Channel(2), Channel(3));
        }
    }
}
