/*
 * Reports whether the mass-enable or seal modifier input is held, reading StationInput on every
 * access.
 */
namespace Dorredor.SimSpaceStation.Common {
    public static class Modifiers {
        public static bool Any => Enable || Seal;
        public static bool Enable => StationInput.Controls.Modifiers.MassEnable.IsPressed();
        public static bool Seal => StationInput.Controls.Modifiers.Seal.IsPressed();
    }
}
