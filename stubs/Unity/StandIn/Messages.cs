// The stand-in's delivery of Unity messages (Awake, Update, ...) found by name on any access level, as Unity does.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UnityEngine.StandIn
{
    internal static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<(Type, string), MethodInfo> _cache = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string name)
        {
            if (_cache.TryGetValue((type, name), out var found))
            {
                return found;
            }
            MethodInfo method = null;
            for (var t = type; t != null && method == null && t != typeof(Object); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(Flags))
                {
                    if (m.Name == name && !m.IsGenericMethod && m.GetParameters().Length == 0)
                    {
                        method = m;
                        break;
                    }
                }
            }
            _cache[(type, name)] = method;
            return method;
        }

        public static void Send(object target, string name)
        {
            var method = Find(target.GetType(), name);
            if (method != null)
            {
                // The result is dropped, so an IEnumerator Start never runs as a coroutine; Unity
                // runs it as one.
                Invoke(method, target, null);
            }
        }

        public static object Invoke(MethodInfo method, object target, object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }
    }
}
