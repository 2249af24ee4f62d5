/*
 * Linear-search helpers for DynamicBuffer. IndexOf returns the index of the first element that
 * Equals the given one, or -1. Contains and Remove are built on IndexOf. Remove deletes only the
 * first match and reports whether one was found.
 */
using System;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Common {
    public static class DynamicBufferExtensions {
        public static int IndexOf<T>(this DynamicBuffer<T> buffer, T element) where T : unmanaged
        {
            // An empty buffer returns -1 without searching.
            if (buffer.Length <= 0)
            {
                return -1;
            }

            if (typeof(T).IsAssignableFrom(typeof(IEquatable<T>)))
            {
                IEquatable<T> e = (IEquatable<T>) element;
                for (int i = 0; i < buffer.Length; i++)
                {
                    if (((IEquatable<T>) buffer[i]).Equals(e))
                    {
                        return i;
                    }
                }
            }
            else
            {
                for (int i = 0; i < buffer.Length; i++)
                {
                    if (buffer[i].Equals(element))
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        public static bool Contains<T>(this DynamicBuffer<T> buffer, T element) where T : unmanaged
        {
            return buffer.IndexOf(element) >= 0;
        }

        public static bool Remove<T>(this DynamicBuffer<T> buffer, T element) where T : unmanaged
        {
            int index = buffer.IndexOf(element);
            if (index < 0)
            {
                return false;
            }

            // RemoveAt shifts later elements down, so the order of the remaining elements is kept.
            buffer.RemoveAt(index);
            return true;
        }
    }
}
