/*
 * Static fixed-step clock: Advance adds frame time, and each TryBeginFixedStep takes one 1/60 s
 * step while the next step time has not passed the presentation time. Public time readings add
 * TimeOffset.
 */
namespace Dorredor.DOTS.Utils
{
    public static class TimeUtil
    {
        private static double _presentationTime;
        private static double _previousFixedTime;
        private static double _nextFixedTime;

        public static float FixedDeltaTime => 1f / 60f;

        public static float TimeOffset { get; set; }

        public static float PresentationTime => (float)(_presentationTime + TimeOffset);

        public static float PreviousFixedTime => (float)(_previousFixedTime + TimeOffset);

        public static float NextFixedTime => (float)(_nextFixedTime + TimeOffset);

        internal static void Reset()
        {
            _presentationTime = 0d;
            _previousFixedTime = 0d;
            _nextFixedTime = FixedDeltaTime;
            TimeOffset = 0f;
        }

        internal static void Advance(float deltaTime) => _presentationTime += deltaTime;

        internal static bool TryBeginFixedStep()
        {
            // Example: after Reset, Advance(0.04) allows two steps, at about 0.017 and 0.033, then
            // refuses because the next step, 0.05, lies ahead.
            if (_nextFixedTime > _presentationTime)
            {
                return false;
            }

            _previousFixedTime = _nextFixedTime;
            _nextFixedTime += FixedDeltaTime;
            return true;
        }
    }
}
