// The stand-in's bookkeeping of the scene: live objects in creation order, frame state and deferred work.
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    internal static class Registry
    {
        public static readonly List<GameObject> Objects = new List<GameObject>();
        public static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        public static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        public static readonly List<Object> PendingDestroy = new List<Object>();
        public static readonly List<Action> EndOfFrame = new List<Action>();
        public static bool InFrame;

        public static void Refresh(Component c)
        {
            var go = c.gameObject;
            bool active = !c._destroyed && go._inScene && go.activeInHierarchy;
            if (active && !c._awoken)
            {
                c._awoken = true;
                Messages.Send(c, "Awake");
                if (c._destroyed)
                {
                    return;
                }
            }
            bool live = active && (c is not Behaviour b || b.enabled);
            if (live != c._live)
            {
                c._live = live;
                Messages.Send(c, live ? "OnEnable" : "OnDisable");
            }
            if (!active && c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
            }
        }

        public static void RefreshHierarchy(GameObject go)
        {
            foreach (var c in go.Components.ToArray())
            {
                Refresh(c);
            }
            foreach (var child in go.transform.Children.ToArray())
            {
                RefreshHierarchy(child.gameObject);
            }
        }

        public static void Register(GameObject go)
        {
            go._inScene = true;
            Objects.Add(go);
            foreach (var c in go.Components)
            {
                if (c is MonoBehaviour mb)
                {
                    Behaviours.Add(mb);
                }
            }
            foreach (var child in go.transform.Children)
            {
                Register(child.gameObject);
            }
        }

        public static void Destroy(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj._destroyed)
            {
                return;
            }
            if (InFrame)
            {
                if (!PendingDestroy.Contains(obj))
                {
                    PendingDestroy.Add(obj);
                }
                return;
            }
            // Outside a frame the object is destroyed at once, whereas Unity's Destroy always
            // waits until after the current Update loop.
            DestroyNow(obj);
        }

        public static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj._destroyed)
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    var all = new List<GameObject>();
                    Collect(go, all);
                    foreach (var g in all)
                    {
                        foreach (var c in g.Components)
                        {
                            if (c._live)
                            {
                                c._live = false;
                                Messages.Send(c, "OnDisable");
                            }
                        }
                    }
                    foreach (var g in all)
                    {
                        foreach (var c in g.Components)
                        {
                            if (c._awoken)
                            {
                                Messages.Send(c, "OnDestroy");
                            }
                            Forget(c);
                        }
                        g._destroyed = true;
                        Objects.Remove(g);
                    }
                    go.transform.DetachFromParent();
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not permitted.");
                    break;
                case Component c:
                    if (c._live)
                    {
                        c._live = false;
                        Messages.Send(c, "OnDisable");
                    }
                    if (c._awoken)
                    {
                        Messages.Send(c, "OnDestroy");
                    }
                    c.gameObject.Components.Remove(c);
                    Forget(c);
                    break;
                case ScriptableObject so:
                    Messages.Send(so, "OnDisable");
                    Messages.Send(so, "OnDestroy");
                    so._destroyed = true;
                    break;
                default:
                    obj._destroyed = true;
                    break;
            }
        }

        private static void Forget(Component c)
        {
            c._destroyed = true;
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                Behaviours.Remove(mb);
            }
        }

        private static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var child in go.transform.Children)
            {
                Collect(child.gameObject, all);
            }
        }
    }
}
