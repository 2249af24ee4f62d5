// Stand-in for Unity's UnityEngine.Time; the stand-in's Engine advances it each frame.
namespace UnityEngine
{
    public class Time
    {
        private static float _timeScale = 1f;

        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale
        {
            get => _timeScale;
            set => _timeScale = value < 0f ? 0f : value;
        }

        /// <summary>
        /// Unity's Time has no such reset; this one restores every value, timeScale and
        /// fixedDeltaTime included.
        /// </summary>
        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0f;
            frameCount = 0;
            _timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
