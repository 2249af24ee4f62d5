// Stand-in for Unity.Collections.NativeSortExtension: in-place sorts of native arrays and lists.
using System;
using System.Collections.Generic;

namespace Unity.Collections
{
    public static class NativeSortExtension
    {
        public static void Sort<T>(this NativeArray<T> array) where T : unmanaged, IComparable<T> =>
            array.AsSpan().Sort();

        public static void Sort<T, U>(this NativeArray<T> array, U comp) where T : unmanaged where U : IComparer<T> =>
            array.AsSpan().Sort(comp);

        public static void Sort<T>(this NativeList<T> list) where T : unmanaged, IComparable<T> =>
            list.AsArray().Sort();
    }
}
