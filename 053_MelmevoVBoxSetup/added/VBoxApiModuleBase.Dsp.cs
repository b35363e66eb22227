namespace Melmevo.VBox.Setup
{
    public abstract partial class VBoxApiModuleBase
    {
        /// <summary>
        /// The unit type and sub type of an API module's 16-bit type code: the unit type in its
        /// high byte, the sub type in its low byte (as a CAN module's definition holds them).
        /// </summary>
        public static (byte unitType, byte subType) GetUnitAndSubtype(ushort unitType) => ((byte)(unitType >> 8), (byte)unitType);
    }
}
