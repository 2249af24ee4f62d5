/*
 * Generic ForEach extensions for sequences and dictionaries, placed in System.Collections.Generic
 * so they come with that namespace's import; on a List<T>, List's own ForEach method wins.
 */
namespace System.Collections.Generic
{
    public static class Collections
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        public static void ForEach<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Action<TKey, TValue> action)
        {
            foreach (var (key, value) in dictionary)
            {
                action(key, value);
            }
        }
    }
}
