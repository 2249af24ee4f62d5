/*
 * Lets any thread queue actions for the main thread and start background work that those actions
 * wait behind. Two static queues are drained by two hidden pump objects created on demand: one
 * lives in the current scene, the other survives scene loads. RunOnWorker starts and records a
 * Task; a pump's Update takes the recorded tasks, waits for them, then runs the actions already
 * queued.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Dorredor.Components
{
    public sealed class MainThreadJobExecutor : MonoBehaviour
    {
        private static readonly ConcurrentQueue<Action> SceneQueue = new ConcurrentQueue<Action>();
        private static readonly ConcurrentQueue<Action> AcrossScenesQueue = new ConcurrentQueue<Action>();
        private static readonly List<Task> Workers = new List<Task>();
        private static MainThreadJobExecutor _scenePump;
        private static MainThreadJobExecutor _acrossScenesPump;
        private static Thread _mainThread;

        /// <summary>
        /// Thread-static, so each thread has its own copy; it is true only while a RunOnWorker body
        /// runs on that thread.
        /// </summary>
        [ThreadStatic] private static bool _onWorker;

        private ConcurrentQueue<Action> _queue;

        /// <summary>
        /// Captured at load so Enqueue can tell whether it runs on the main thread, the only thread
        /// allowed to create the pump GameObjects.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void RecordMainThread() => _mainThread = Thread.CurrentThread;

        public static void ExecuteOnMainThread(Action action) => Enqueue(SceneQueue, action);

        public static void ExecuteOnMainThreadAcrossScenes(Action action) => Enqueue(AcrossScenesQueue, action);

        internal static void RunOnWorker(Action work)
        {
            EnsurePumps();
            lock (Workers)
            {
                Workers.Add(Task.Run(() =>
                {
                    _onWorker = true;
                    try
                    {
                        work();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    finally
                    {
                        _onWorker = false;
                    }
                }));
            }
        }

        private static void Enqueue(ConcurrentQueue<Action> queue, Action action)
        {
            queue.Enqueue(action);
            // An action queued off the main thread before any pump exists waits until a
            // main-thread call creates the pumps.
            if (!_onWorker && Thread.CurrentThread == _mainThread)
            {
                EnsurePumps();
            }
        }

        private static void EnsurePumps()
        {
            // Unity's bool test is false for destroyed objects, so a scene pump lost on scene
            // unload is recreated here.
            if (!_scenePump)
            {
                _scenePump = CreatePump(SceneQueue);
            }

            if (!_acrossScenesPump)
            {
                _acrossScenesPump = CreatePump(AcrossScenesQueue);
                DontDestroyOnLoad(_acrossScenesPump.gameObject);
            }
        }

        private static MainThreadJobExecutor CreatePump(ConcurrentQueue<Action> queue)
        {
            var pump = new GameObject(nameof(MainThreadJobExecutor)).AddComponent<MainThreadJobExecutor>();
            pump._queue = queue;
            return pump;
        }

        private void Update()
        {
            Task[] workers;
            lock (Workers)
            {
                workers = Workers.ToArray();
                Workers.Clear();
            }
            // Blocks the main thread until each taken task ends; each task catches and logs its
            // own exception, so WaitAll does not throw for them.
            Task.WaitAll(workers);

            // The count is read once, so actions enqueued during draining wait a frame: with 3
            // queued, one of which enqueues another, 3 run now and 1 next Update.
            for (var count = _queue.Count; count > 0 && _queue.TryDequeue(out var action); count--)
            {
                action();
            }
        }

        private void OnDestroy()
        {
            // Clears the shared static queue, so actions pending when a scene pump is destroyed
            // are dropped, not run later.
            _queue.Clear();
        }
    }
}
