// The stand-in's rule for which fields Unity serializes (used by Instantiate and by the JSON asset reader).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
    internal static class Fields
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, FieldInfo[]> _cache = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, bool> _plain = new Dictionary<Type, bool>();

        public static FieldInfo[] Serialized(Type type)
        {
            if (_cache.TryGetValue(type, out var fields))
            {
                return fields;
            }
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                bool standIn = t.Assembly == typeof(Object).Assembly && (t.Namespace?.StartsWith("UnityEngine") == true || t.Namespace == "TMPro" || t.Namespace == "Unity.VectorGraphics");
                bool odin = typeof(Sirenix.OdinInspector.SerializedScriptableObject).IsAssignableFrom(t);
                foreach (var f in t.GetFields(Flags))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    bool marked = f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(SerializeReference));
                    // A field marked [SerializeReference] with an interface or abstract type is
                    // skipped here, because the type check still applies, whereas Unity serializes
                    // such fields by reference.
                    if (standIn ? IsSerializable(f.FieldType) : marked && (odin || IsSerializable(f.FieldType)))
                    {
                        list.Add(f);
                    }
                }
            }
            fields = list.ToArray();
            _cache[type] = fields;
            return fields;
        }

        public static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                // Jagged arrays and nested lists pass this check through the recursion, unlike
                // Unity, which does not serialize nested container types.
                return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(t.GetGenericArguments()[0]);
            }
            if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || t.Namespace?.StartsWith("System") == true)
            {
                return false;
            }
            return t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Namespace == "Unity.Mathematics");
        }

        public static bool IsPlainValue(Type t)
        {
            if (!t.IsValueType)
            {
                return false;
            }
            if (t.IsPrimitive || t.IsEnum)
            {
                return true;
            }
            if (_plain.TryGetValue(t, out var plain))
            {
                return plain;
            }
            _plain[t] = true;
            plain = true;
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                plain &= IsPlainValue(f.FieldType);
            }
            _plain[t] = plain;
            return plain;
        }

        public static object Create(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(t);
            }
        }
    }
}
