namespace Melmevo.LabSatScenarioConverter.ViewModels
{
    /// <summary>
    /// How the channels of a .LS2/.LS3 recording are used, as read from its header.
    /// </summary>
    public enum ChannelMode
    {
        SingleBitA,
        DoubleBitA,
        SingleBitB,
        DoubleBitB,
        SingleBitCombined,
        SingleBitWithDio,

        /// <summary>
        /// Any other layout, such as three constellations.
        /// </summary>
        Unknown,
    }
}
