// Stand-in for Unity's UnityEngine.Events: runtime listeners plus serialized (persistent) calls to a target's public method.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>A call set in the inspector: target.method(), target.method(event arguments) or target.method(argument); a GameObject target reaches its components' methods.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;
        public string argument;

        internal void Invoke(object[] args)
        {
            if (target == null || string.IsNullOrEmpty(method))
            {
                return;
            }
            var receivers = new List<object> { target };
            // In Unity a persistent call is bound to one object and one method signature. Here the
            // first public method of that name whose parameters fit is called, searching the
            // GameObject and then each of its components in order.
            if (target is GameObject go)
            {
                receivers.AddRange(go.GetComponents<Component>());
            }
            foreach (var receiver in receivers)
            {
                foreach (var m in receiver.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (m.Name != method)
                    {
                        continue;
                    }
                    var parameters = m.GetParameters();
                    if (argument != null && parameters.Length == 1)
                    {
                        var type = parameters[0].ParameterType;
                        object value = type.IsEnum ? Enum.Parse(type, argument) : Convert.ChangeType(argument, type, CultureInfo.InvariantCulture);
                        m.Invoke(receiver, new[] { value });
                        return;
                    }
                    if (argument == null && parameters.Length == args.Length)
                    {
                        m.Invoke(receiver, args);
                        return;
                    }
                    if (parameters.Length == 0)
                    {
                        m.Invoke(receiver, null);
                        return;
                    }
                }
            }
            Debug.LogError($"UnityEvent: no method {method} on {target.GetType().Name}");
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> calls = new List<PersistentCall>();
        [NonSerialized] private readonly List<Delegate> _listeners = new List<Delegate>();

        protected void Add(Delegate call) => _listeners.Add(call);

        protected void Raise(params object[] args)
        {
            foreach (var call in calls.ToArray())
            {
                call.Invoke(args);
            }
            foreach (var listener in _listeners.ToArray())
            {
                listener.DynamicInvoke(args);
            }
        }

        public void RemoveAllListeners() => _listeners.Clear();

        public int GetPersistentEventCount() => calls.Count;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void Invoke() => Raise();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0) => Raise(arg0);
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void Invoke(T0 arg0, T1 arg1) => Raise(arg0, arg1);
    }
}
