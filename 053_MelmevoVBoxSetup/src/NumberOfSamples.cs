namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Number Of Samples
    /// </summary>
    public enum NumberOfSamples
    {
        /// <summary>
        /// One
        /// </summary>
        One = 1,
        /// <summary>
        /// Three
        /// </summary>
        Three = 3,

        // the VBOX III's and the VBOX3i robot module's names
        SingleSample = One,
        OneSample = One,

        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        ThreeSamples = Three,
    }
}
