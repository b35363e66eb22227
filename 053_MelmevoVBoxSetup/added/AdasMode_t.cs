using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The ADAS mode word of the unit's settings (<see cref="ADAS_EEprom_t.Mode"/>): the unit's role
    /// (subject with one, several or three targets or with lines, or target n of m). The unit's own
    /// numbers are not in the tree: the modes are numbered here in this order, and None (all bits
    /// set, the value the ADAS settings use for "no valid mode") marks a unit without ADAS.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AdasMode_t
    {
        public Modes Value;

        public enum Modes : ushort
        {
            Off = 0,
            Subject = 1,
            Subject_MultiTarget = 2,
            Subject_TripleTarget = 3,
            Subject_Line = 4,
            Target_1of1 = 5,
            Target_1of2 = 6,
            Target_2of2 = 7,
            Target_1of3 = 8,
            Target_2of3 = 9,
            Target_3of3 = 10,
            None = 0xFFFF,
        }

        public override string ToString() => Value.ToString();
    }
}
