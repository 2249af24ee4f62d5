// Stand-in for Unity's UnityEngine.Object static API: Instantiate, Destroy, DontDestroyOnLoad, Find*ByType.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public partial class Object
    {
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Cloner.Instantiate(original, null, true, position, rotation);

        public static void Destroy(Object obj) => Registry.Destroy(obj);

        public static void DestroyImmediate(Object obj) => Registry.DestroyNow(obj);

        /// <summary>
        /// Unity only honours DontDestroyOnLoad on a root object and warns otherwise. This stub
        /// flags the root of whatever hierarchy the target is in.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject._dontDestroyOnLoad = true;
            }
        }

        public static T[] FindObjectsByType<T>() where T : Object => Find<T>(false);

        public static T FindAnyObjectByType<T>() where T : Object => First<T>(false);

        private static T First<T>(bool includeInactive) where T : Object
        {
            var all = Find<T>(includeInactive);
            return all.Length > 0 ? all[0] : null;
        }

        private static T[] Find<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (var go in Registry.Objects)
            {
                if (go._destroyed || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (go is T g)
                {
                    list.Add(g);
                }
                foreach (var c in go.Components)
                {
                    if (c is T t && !c._destroyed)
                    {
                        list.Add(t);
                    }
                }
            }
            return list.ToArray();
        }
    }
}
