// The stand-in's Instantiate: a deep copy of a hierarchy's serialized fields, references inside it remapped to the copies.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    internal static class Cloner
    {
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original._destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)Fields.Create(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject)
                {
                    Messages.Send(copy, "Awake");
                    Messages.Send(copy, "OnEnable");
                }
                return copy;
            }
            var root = CloneStructure(source, map);
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            root.name = source.name + "(Clone)";
            var t = root.transform;
            if (source.transform.parent != null && (parent == null || worldPositionStays))
            {
                t.position = source.transform.position;
                t.rotation = source.transform.rotation;
            }
            if (parent != null)
            {
                t.SetParent(parent, worldPositionStays);
            }
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            if (parent == null || parent.gameObject._inScene)
            {
                Registry.Register(root);
                Registry.RefreshHierarchy(root);
            }
            return (Object)map[original];
        }

        internal static GameObject CloneStructure(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name, source.transform.GetType(), false)
            {
                layer = source.layer,
                tag = source.tag,
                hideFlags = source.hideFlags,
                _activeSelf = source._activeSelf,
            };
            map[source] = go;
            map[source.transform] = go.transform;
            for (int i = 1; i < source.Components.Count; i++)
            {
                var c = (Component)Fields.Create(source.Components[i].GetType());
                c._gameObject = go;
                go.Components.Add(c);
                map[source.Components[i]] = c;
            }
            foreach (var child in source.transform.Children)
            {
                CloneStructure(child.gameObject, map).transform.SetParent(go.transform, false);
            }
            return go;
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            if (source is ISerializationCallbackReceiver before)
            {
                before.OnBeforeSerialize();
            }
            foreach (var f in Fields.Serialized(source.GetType()))
            {
                f.SetValue(target, CopyValue(f.GetValue(source), map));
            }
            if (target is ISerializationCallbackReceiver after)
            {
                after.OnAfterDeserialize();
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            // A null field that is not an Object reference stays null here. Unity's serializer
            // instead stores a new empty instance for a null field of a serializable class, array
            // or list.
            if (value == null)
            {
                return null;
            }
            if (value is Object o)
            {
                return map.TryGetValue(o, out var mapped) ? mapped : o;
            }
            var t = value.GetType();
            if (value is string || Fields.IsPlainValue(t))
            {
                return value;
            }
            if (value is Array array)
            {
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value)
                {
                    copy.Add(CopyValue(item, map));
                }
                return copy;
            }
            var instance = Fields.Create(t);
            CopyFields(value, instance, map);
            return instance;
        }
    }
}
