// The stand-in's input side of the Engine API (filled in with the Input System stand-in).
namespace UnityEngine.StandIn
{
    public static partial class Engine
    {
        private static void BeginInputFrame()
        {
        }

        private static void EndInputFrame()
        {
        }

        private static void ResetInput()
        {
        }
    }
}
