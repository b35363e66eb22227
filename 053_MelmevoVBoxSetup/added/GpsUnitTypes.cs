using Melmevo.Core;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Unit types of the VBOX III family, whose outputs run from a 40 MHz processor clock
    /// (OutputConfigure). The family's base unit is the VBOX 3i (<see cref="UnitType.VBOX3i"/>: the
    /// output settings check it for V3 and ADAS firmware); the code gives no number for the other
    /// variants, so they are chosen (0xE0 to 0xE9, clear of the unit catalogue's numbers; README).
    /// </summary>
    public static class GpsUnitTypes
    {
        public const byte VBox3 = (byte)UnitType.VBOX3i;
        public const byte VBox3_1 = 0xE0;
        public const byte VBox3_2 = 0xE1;
        public const byte VBox3_3 = 0xE2;
        public const byte VBox3Ftswc = 0xE3;
        public const byte VBox3FtswcP = 0xE4;
        public const byte VBox3FtswcV2 = 0xE5;
        public const byte VBox3_1Fts = 0xE6;
        public const byte VBox3_1Fts_P = 0xE7;
        public const byte VBoxVidi = 0xE8;
        public const byte VBox3F_Link = 0xE9;
    }
}
