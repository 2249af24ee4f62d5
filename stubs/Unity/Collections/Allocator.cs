// Stand-in for Unity.Collections' allocators, container interfaces and safety attributes.
using System;

namespace Unity.Collections
{
    public enum Allocator
    {
        /// <summary>
        /// Only three of Unity's allocator values are defined here; Unity's Allocator enum also has
        /// members such as Invalid and None.
        /// </summary>
        Temp = 2,
        TempJob = 3,
        Persistent = 4,
    }

    /// <summary>
    /// Only ClearMemory is defined here; Unity's NativeArrayOptions also has UninitializedMemory.
    /// </summary>
    public enum NativeArrayOptions
    {
        ClearMemory = 1,
    }

    public static class AllocatorManager
    {
        public struct AllocatorHandle
        {
            public Allocator ToAllocator;

            public static implicit operator AllocatorHandle(Allocator a) => new AllocatorHandle { ToAllocator = a };
        }
    }

    public interface INativeDisposable : IDisposable
    {
        Jobs.JobHandle Dispose(Jobs.JobHandle inputDeps);
    }

    public interface IIndexable<T> where T : unmanaged
    {
        int Length { get; }
    }

    public interface INativeList<T> : IIndexable<T> where T : unmanaged
    {
        T this[int index] { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableParallelForRestrictionAttribute : Attribute
    {
    }

    // Shared, growable storage behind NativeArray, NativeList and DynamicBuffer; copies of a container share it.
    internal sealed class NativeStore<T>
    {
        public T[] Items;
        public int Count;

        public NativeStore(int capacity) => Items = new T[Math.Max(capacity, 4)];

        public ref T At(int index)
        {
            if ((uint)index >= (uint)Count)
            {
                throw new IndexOutOfRangeException($"Index {index} is out of range of '{Count}' Length.");
            }
            return ref Items[index];
        }

        public void Add(in T value)
        {
            if (Count == Items.Length)
            {
                Array.Resize(ref Items, Items.Length * 2);
            }
            Items[Count++] = value;
        }

        public void RemoveAt(int index)
        {
            At(index);
            Array.Copy(Items, index + 1, Items, index, Count - index - 1);
            Items[--Count] = default;
        }

        public void Clear()
        {
            Array.Clear(Items, 0, Count);
            Count = 0;
        }

        public T[] ToArray() => Items.AsSpan(0, Count).ToArray();
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    // Stand-in for Unity's NativeDisableUnsafePtrRestrictionAttribute (the namespace is imported, nothing in it used).
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableUnsafePtrRestrictionAttribute : Attribute
    {
    }
}
