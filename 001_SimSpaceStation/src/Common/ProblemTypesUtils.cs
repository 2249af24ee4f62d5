/*
 * Casts a ProblemTypes value to a byte, with the call marked for aggressive inlining.
 */
using System.Runtime.CompilerServices;

namespace Dorredor.SimSpaceStation.Common {
    public static class ProblemTypesUtils {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte ToNumber(this ProblemTypes pt) {
            return (byte) pt;
        }
    }
}
