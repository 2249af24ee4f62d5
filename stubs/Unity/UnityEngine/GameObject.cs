// Stand-in for Unity's UnityEngine.GameObject: components, hierarchy activity, scene membership.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal bool _inScene;
        internal bool _dontDestroyOnLoad;
        internal bool _activeSelf = true;
        private Transform _transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, typeof(Transform), false)
        {
            Registry.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, Type transformType, bool inScene)
        {
            this.name = name;
            _transform = (Transform)Activator.CreateInstance(transformType, true);
            _transform._gameObject = this;
            Components.Add(_transform);
            _inScene = inScene;
        }

        public Transform transform => _transform;
        /// <summary>
        /// Any layer value is kept here, whereas Unity accepts only layers 0 to 31 and logs an
        /// error otherwise.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws when the tag is not defined
        /// in the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (var t = _transform; t != null; t = t.parent)
                {
                    if (!t.gameObject._activeSelf)
                    {
                        return false;
                    }
                }
                return _inScene;
            }
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            _activeSelf = value;
            Registry.RefreshHierarchy(this);
        }

        internal void ReplaceTransform(Type transformType)
        {
            var old = _transform;
            var replacement = (Transform)Activator.CreateInstance(transformType, true);
            replacement._gameObject = this;
            replacement.TakeOver(old);
            Components[0] = replacement;
            _transform = replacement;
            old._destroyed = true;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType != _transform.GetType())
                {
                    ReplaceTransform(componentType);
                }
                return _transform;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // Only the first two required types are read, though Unity's RequireComponent can
                // name a third.
                foreach (var required in new[] { require.m_Type0, require.m_Type1 })
                {
                    if (required != null && GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            // Any UIBehaviour, the EventSystem included, gets a RectTransform here, whereas Unity
            // adds one only where a RequireComponent asks for it.
            if (typeof(EventSystems.UIBehaviour).IsAssignableFrom(componentType) || componentType == typeof(Canvas))
            {
                if (!(_transform is RectTransform))
                {
                    ReplaceTransform(typeof(RectTransform));
                }
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            component._gameObject = this;
            Components.Add(component);
            if (_inScene)
            {
                if (component is MonoBehaviour mb)
                {
                    Registry.Behaviours.Add(mb);
                }
                Registry.Refresh(component);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var c in Components)
            {
                if (c is T t && !c._destroyed)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in Components)
            {
                if (type.IsInstanceOfType(c) && !c._destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            Collect(list, false, true, false);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            var all = ToArray<Component>(GetComponentsInChildren<Component>(includeInactive), type);
            return all.Length > 0 ? all[0] : null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(list, includeInactive, true, true);
            return list.ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
            => ToArray<Component>(GetComponentsInChildren<Component>(includeInactive), type);

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            var all = GetComponentsInParent<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = _transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy || !_inScene)
                {
                    t.gameObject.Collect(list, true, true, false);
                }
            }
            return list.ToArray();
        }

        private void Collect<T>(List<T> list, bool includeInactive, bool self, bool children)
        {
            if (self && (includeInactive || activeInHierarchy || !_inScene || !children))
            {
                foreach (var c in Components)
                {
                    if (c is T t && !c._destroyed)
                    {
                        list.Add(t);
                    }
                }
            }
            if (children)
            {
                foreach (var child in _transform.Children)
                {
                    child.gameObject.Collect(list, includeInactive, true, true);
                }
            }
        }

        private static T[] ToArray<T>(Component[] source, Type type) where T : Component
        {
            var list = new List<T>();
            foreach (var c in source)
            {
                if (type.IsInstanceOfType(c))
                {
                    list.Add((T)c);
                }
            }
            return list.ToArray();
        }
    }
}
