namespace Melmevo.VBox.Setup
{
    using Melmevo.VBox.Setup.Eeprom;

    /// <summary>
    /// The dual antenna separation of the VBOX 4 image, in metres, for the unit's type and
    /// sub-type (the VBOX 4's sub-types keep it as stored).
    /// </summary>
    internal static class DantConfigExtensions
    {
        public static float GetSeparation(this DantConfig_t dantConfig, ushort unitType, byte subType) => (float)dantConfig.Separation;

        public static void SetSeparation(ref this DantConfig_t dantConfig, ushort unitType, byte subType, float separation) => dantConfig.Separation = separation;
    }
}
