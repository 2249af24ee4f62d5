// Stand-in for Unity's UnityEngine.Object: identity, name, and Unity's null semantics after Destroy.
using System;

namespace UnityEngine
{
    public partial class Object
    {
        private static int _nextInstanceId;
        /// <summary>
        /// Every object here gets a negative id, counting down from -1. Unity also hands out
        /// positive ids, for example to loaded assets.
        /// </summary>
        [NonSerialized] private readonly int _instanceId = --_nextInstanceId;
        [NonSerialized] private string _name = "";
        [NonSerialized] internal bool _destroyed;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        public HideFlags hideFlags { get; set; }

        internal virtual string GetName() => _name;
        internal virtual void SetName(string value) => _name = value ?? "";

        private static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o._destroyed;

        public static implicit operator bool(Object exists) => IsAlive(exists);

        public static bool operator ==(Object x, Object y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            return !IsAlive(x) && !IsAlive(y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);
        public override int GetHashCode() => _instanceId;
        public override string ToString() => IsAlive(this) ? $"{name} ({GetType().FullName})" : "null";
    }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontSave = 52,
        HideAndDontSave = 61,
    }
}
