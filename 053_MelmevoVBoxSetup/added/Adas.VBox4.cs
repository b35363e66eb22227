namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The ADAS settings the object was created from (its InitialSettings), as the VBOX 4 module
    /// (091) reads and renews them around a settings write.
    /// </summary>
    public partial class Adas
    {
        public ADAS_EEprom_t GetAdasDataAtCreation() => InitialSettings;

        public void SetDataAtCreation(ADAS_EEprom_t adasSettings) => InitialSettings = adasSettings;
    }

    /// <summary>
    /// After the unit's defaults are restored the optimisation read is the new baseline (the VBOX 4
    /// module, 091), so it no longer shows as changed.
    /// </summary>
    public partial class GpsEngine
    {
        public void ClearChangesOnResetDefaults() => this.oldOptimisation = this.Optimisation;
    }
}
