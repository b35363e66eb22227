namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Which VBOX 3i firmware generation a unit check applies to.
    /// </summary>
    public enum Vb3iFirmware
    {
        Unspecified,
        PreV3,
        V3,

        // The firmware the unit checks of the modules name: the standard (pre-V3) firmware and
        // the V3 firmware of the strain electronics.
        Standard = PreV3,
        StrainElectronicsV3 = V3,

        // The VBOX 3i variants (sub type letters) that the GPS engine checks name. The sources
        // give no letters for them; these are chosen beside 'a'..'e', '3', '4', 'S' and 's'
        // (ModuleExtensionMethods, README).
        SXO = 'f',
        SXO_RSW4 = 'g',
        SXODualAntenna = 'h',
        DFHighAccuracy = 'i',
        SXO_ADAS = 'j',
        VBOX_Automotive_Boil = 'B',
        VBOX_PPX = 'P',
    }
}
