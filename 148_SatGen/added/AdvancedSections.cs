namespace Melmevo.SatGen
{
    /// <summary>
    /// The sections of the advanced settings that the atmosphere settings offer.
    /// </summary>
    public enum AdvancedSections
    {
        GoldSatLab,
        NationalInstitutes
    }
}
