using Unity.Collections;
using System;

namespace Dorredor.SimSpaceStation.Common {
    /// <summary>
    /// FIFO queue without duplicates. The list keeps the order, and the hash map records which
    /// values are queued. Enqueue ignores values already in the map. Dequeue takes from the front
    /// and clears the value from the map, so it can be queued again. Always pass both collections
    /// together.
    /// </summary>
    public static class NativeHashQueue {
        public static T Dequeue<T, TIgnored>(ref NativeList<T> list, ref NativeParallelHashMap<T, TIgnored> set)
            where T : unmanaged, IEquatable<T> where TIgnored : unmanaged
        {
            T val = list.Dequeue();
            set.Remove(val);
            return val;
        }

        public static void Enqueue<T, TIgnored>(ref T val, ref NativeList<T> list,
                ref NativeParallelHashMap<T, TIgnored> set) where T : unmanaged, IEquatable<T> where TIgnored : unmanaged
        {
            if (set.ContainsKey(val))
            {
                return;
            }

            set[val] = default;
            list.Add(val);
        }
    }
}
