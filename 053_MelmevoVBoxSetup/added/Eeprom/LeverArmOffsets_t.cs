using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup.Eeprom
{
    /// <summary>
    /// A lever arm offset as the unit stores it: X ahead, Y right, Z down, in metres.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LeverArmOffsets_t
    {
        public float X;
        public float Y;
        public float Z;
    }
}
