// The stand-in's driver API for the Player and tests: scenes, the frame loop in Unity's order, quit, reset, object listing.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static partial class Engine
    {
        /// <summary>Unscaled length of one frame in seconds (Time.deltaTime = FrameTime * Time.timeScale).</summary>
        public static float FrameTime { get; set; } = 1f / 60f;

        /// <summary>Where Debug writes; null means Console.Out.</summary>
        public static TextWriter LogWriter
        {
            get => Debug.Output;
            set => Debug.Output = value;
        }

        public static bool HasQuit { get; private set; }

        /// <summary>Every exception logged (Debug.LogException, and those thrown by Unity messages, which are logged as Unity does).</summary>
        public static List<Exception> Exceptions { get; } = new List<Exception>();

        public static void RegisterScene(string name, Action build) => SceneManager.Builders[name] = build;

        public static void Frame()
        {
            if (Registry.InFrame)
            {
                throw new InvalidOperationException("Engine.Frame called during a frame.");
            }
            Registry.InFrame = true;
            try
            {
                Time.frameCount++;
                // Time advances by the fixed FrameTime every frame, unlike Unity, where deltaTime
                // follows the real elapsed time.
                Time.unscaledDeltaTime = FrameTime;
                Time.unscaledTime += FrameTime;
                Time.deltaTime = FrameTime * Time.timeScale;
                Time.time += Time.deltaTime;
                BeginInputFrame();
                RunStarts();
                // Unlike Unity, no FixedUpdate or physics step runs before Update; a frame sends
                // only Start, Update and LateUpdate.
                Send("Update");
                foreach (var coroutine in Registry.Coroutines.ToArray())
                {
                    coroutine.Tick();
                }
                RunStarts();
                Send("LateUpdate");
            }
            finally
            {
                Registry.InFrame = false;
            }
            while (Registry.PendingDestroy.Count > 0)
            {
                var pending = Registry.PendingDestroy.ToArray();
                Registry.PendingDestroy.Clear();
                foreach (var obj in pending)
                {
                    Registry.DestroyNow(obj);
                }
            }
            var endOfFrame = Registry.EndOfFrame.ToArray();
            Registry.EndOfFrame.Clear();
            foreach (var action in endOfFrame)
            {
                action();
            }
            EndInputFrame();
            if (Application.QuitRequested)
            {
                Application.QuitRequested = false;
                Quit();
            }
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count && !HasQuit; i++)
            {
                Frame();
            }
        }

        private static void RunStarts()
        {
            bool started = true;
            while (started)
            {
                started = false;
                foreach (var mb in Registry.Behaviours.ToArray())
                {
                    if (mb._live && !mb._started && !mb._destroyed)
                    {
                        mb._started = true;
                        started = true;
                        Messages.Send(mb, "Start");
                    }
                }
            }
        }

        private static void Send(string message)
        {
            foreach (var mb in Registry.Behaviours.ToArray())
            {
                if (mb._live && mb._started && !mb._destroyed && Messages.Find(mb.GetType(), message) != null)
                {
                    Messages.Send(mb, message);
                }
            }
        }

        /// <summary>Raises OnApplicationQuit on every live MonoBehaviour, then Application.quitting.</summary>
        public static void Quit()
        {
            if (HasQuit)
            {
                return;
            }
            HasQuit = true;
            foreach (var mb in Registry.Behaviours.ToArray())
            {
                if (!mb._destroyed)
                {
                    Messages.Send(mb, "OnApplicationQuit");
                }
            }
            Application.RaiseQuitting();
        }

        /// <summary>The scene's live root objects in creation order.</summary>
        public static GameObject[] RootObjects()
        {
            var roots = new List<GameObject>();
            foreach (var go in Registry.Objects)
            {
                if (go.transform.parent == null && !go._destroyed)
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }

        /// <summary>Every live object in the scene (active or not) in creation order.</summary>
        public static GameObject[] AllObjects() => Registry.Objects.ToArray();

        /// <summary>Destroys everything, forgets cached assets and PlayerPrefs, resets time, input, quit state, consent and analytics.</summary>
        public static void Reset()
        {
            Registry.InFrame = false;
            foreach (var go in RootObjects())
            {
                Registry.DestroyNow(go);
            }
            Registry.Objects.Clear();
            Registry.Behaviours.Clear();
            Registry.Coroutines.Clear();
            Registry.PendingDestroy.Clear();
            Registry.EndOfFrame.Clear();
            Assets.Clear();
            PlayerPrefs.Unload();
            Time.Reset();
            SceneManager.Reset();
            Application.QuitRequested = false;
            Application.ClearQuitting();
            Physics.simulationMode = SimulationMode.FixedUpdate;
            HasQuit = false;
            Exceptions.Clear();
            ResetInput();
            ((Unity.Services.Analytics.RecordingAnalyticsService)Unity.Services.Analytics.AnalyticsService.Instance).Reset();
            UnityConsent.EndUserConsent.SetConsentState(new UnityConsent.ConsentState());
            foreach (var method in Serialized.StaticMethodsWith(typeof(RuntimeInitializeOnLoadMethodAttribute)))
            {
                method.Invoke(null, null);
            }
        }
    }
}
