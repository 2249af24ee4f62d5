/*
 * Stack and queue operations on NativeList. Push, Pop and PeekEnd work at the end of the list.
 * Enqueue, Dequeue and PeekStart work at the front. Pop, Dequeue and both peeks throw
 * InvalidOperationException on an empty list. Dequeue removes index 0, which shifts every
 * remaining element, so its cost grows with length.
 */
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Mathematics;

namespace Dorredor.SimSpaceStation.Common {
    public static class NativeListExtensions {
        public static void Push<T>(this NativeList<T> collection, T element) where T : unmanaged
        {
            collection.Add(element);
        }

        public static T Pop<T>(this NativeList<T> collection) where T : unmanaged
        {
            collection.CheckCollection();
            int i = collection.Length - 1;
            T val = collection[i];
            collection.RemoveAt(i);
            return val;
        }

        public static T PeekEnd<T>(this NativeList<T> collection) where T : unmanaged
        {
            collection.CheckCollection();
            return collection[collection.Length - 1];
        }

        public static T PeekStart<T>(this NativeList<T> collection) where T : unmanaged
        {
            collection.CheckCollection();
            return collection[0];
        }

        public static void Enqueue<T>(this NativeList<T> collection, T element) where T : unmanaged
        {
            collection.Add(element);
        }

        public static T Dequeue<T>(this NativeList<T> collection) where T : unmanaged
        {
            collection.CheckCollection();
            T val = collection[0];
            collection.RemoveAt(0);
            return val;
        }

        private static void CheckCollection<T>(this NativeList<T> collection) where T : unmanaged
        {
            if (collection.Length <= 0)
            {
                throw new InvalidOperationException("Cannot pop an element off an empty list.");
            }
        }

        /// <summary>
        /// Fisher–Yates shuffle over the inclusive range [startIndex, endIndex]; NextInt's upper
        /// bound is exclusive, so j lies in [startIndex, i]. Example: with startIndex 2 and
        /// endIndex 4, i = 4 swaps with 2..4, then i = 3 swaps with 2..3. If endIndex &lt;=
        /// startIndex, nothing happens.
        /// </summary>
        public static void PartialShuffle<T>(this ref NativeList<T> list, ref Unity.Mathematics.Random r, int startIndex, int endIndex)
                where T : unmanaged
        {
            for (int i = endIndex; i >= startIndex + 1; i--)
            {
                int j = r.NextInt(startIndex, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }
}
