/*
 * Copies a DynamicBuffer into a new managed array of the same length, element by element; an empty
 * buffer gives an empty array.
 */
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Common {
    public static class Extensions {
        public static T[] ToArray<T>(this DynamicBuffer<T> buffer) where T : unmanaged
        {
            T[] arr = new T[buffer.Length];
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = buffer[i];
            }

            return arr;
        }
    }
}
