// Stand-in for Unity.Collections.NativeReference<T>: one value whose copies share storage.
using System;
using Unity.Jobs;

namespace Unity.Collections
{
    public struct NativeReference<T> : INativeDisposable, IEquatable<NativeReference<T>> where T : unmanaged
    {
        private sealed class Box
        {
            public T Value;
        }

        private readonly Box _box;

        public NativeReference(T value, AllocatorManager.AllocatorHandle allocator) => _box = new Box { Value = value };

        public T Value
        {
            get => _box.Value;
            set => _box.Value = value;
        }

        /// <summary>
        /// Nothing is freed here, so Value stays usable after Dispose, unlike in Unity.
        /// </summary>
        public void Dispose()
        {
        }

        public JobHandle Dispose(JobHandle inputDeps) => inputDeps;

        public bool Equals(NativeReference<T> other) => _box == other._box;
        public override bool Equals(object obj) => obj is NativeReference<T> other && Equals(other);
        public override int GetHashCode() => _box == null ? 0 : _box.GetHashCode();
    }
}
